/*
 * Base class for query types that hold one Npgsql command on a connection the caller supplies;
 * Dispose frees only that command.
 */
using System;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public abstract class DisposableCommandQuery : IDisposable
    {
        protected NpgsqlCommand _command;

        /// <summary>
        /// The connection is only borrowed here, so the caller must still close it after disposing
        /// this object.
        /// </summary>
        protected DisposableCommandQuery(NpgsqlConnection connection, string command)
        {
            _command = new NpgsqlCommand
            {
                CommandText = command, 
                Connection = connection,
            };
        }
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
