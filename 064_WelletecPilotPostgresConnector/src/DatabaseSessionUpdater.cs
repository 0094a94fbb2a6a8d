/*
 * Stores a session GUID in session_id on the databaseid rows whose data column equals a given
 * database GUID.
 */
using System.Data;
using Npgsql;
using System;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseSessionUpdater : DisposableCommandBase
    {
        private const string COMMAND = @"update databaseid set session_id = @sessionId where data = @databaseId";

        public DatabaseSessionUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        /// <summary>
        /// Both parameters are built and bound inside each call. Every row whose data equals
        /// databaseId is updated, and none is updated when nothing matches.
        /// </summary>
        public void Update(Guid sessionId, Guid databaseId)
        {
            _command.Parameters.Add(new NpgsqlParameter { ParameterName = "@sessionId", Value = sessionId, DbType = DbType.Guid });
            _command.Parameters.Add(new NpgsqlParameter { ParameterName = "@databaseId", DbType = DbType.Guid, Value = databaseId });

            _command.ExecuteScalar();
        }
    }
}
