/*
 * Drops a PostgreSQL database by name, using one reusable command bound to a connection the caller
 * supplies.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseDeleteCommand : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public DatabaseDeleteCommand(NpgsqlConnection serverConnection)
        {
            _command = new NpgsqlCommand { Connection = serverConnection };
        }

        public async Task DeleteAsync(string dbName)
        {
            // Doubling embedded quotes keeps the name a single quoted identifier, and FORCE ends
            // other sessions on that database first.
            _command.CommandText = $"DROP DATABASE \"{dbName?.Replace("\"", "\"\"")}\" WITH (FORCE)";

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            // Only the command is released; the connection stays with the caller.
            _command.Dispose();
        }
    }
}
