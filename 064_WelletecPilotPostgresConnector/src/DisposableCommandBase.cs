using System.Data;
using Npgsql;
using System;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Base for commands built once on a shared connection, with the text fixed at construction.
    /// </summary>
    public abstract class DisposableCommandBase : IDisposable
    {
        protected NpgsqlCommand _command;

        protected DisposableCommandBase(NpgsqlConnection connection, string command)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = command,
                CommandType = CommandType.Text
            };
        }

        /// <summary>
        /// Disposes only the command; the connection belongs to the caller and stays open.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
