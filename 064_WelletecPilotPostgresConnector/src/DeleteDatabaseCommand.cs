/*
 * Drops a named database over a server connection, doubling embedded quotes in the name the same
 * way DatabaseCreator does.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class DeleteDatabaseCommand : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public DeleteDatabaseCommand(NpgsqlConnection serverConnection)
        {
            _command = new NpgsqlCommand { Connection = serverConnection };
        }

        public async Task DeleteAsync(string dbName)
        {
            // WITH (FORCE) makes PostgreSQL terminate other sessions on that database instead of
            // failing the drop; PostgreSQL 13 or later accepts this option.
            _command.CommandText = "DROP DATABASE \"" + dbName?.Replace("\"", "\"\"") + "\" WITH (FORCE)";
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
