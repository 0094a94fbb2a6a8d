/*
 * Issues CREATE DATABASE with a given name and owner over a server-level connection. Each
 * CreateAsync call rewrites the text of one command that is reused across calls.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseCreator : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public DatabaseCreator(NpgsqlConnection serverConnection)
        {
            _command = new NpgsqlCommand { Connection = serverConnection };
        }

        public async Task CreateAsync(string dbName, string dbOwner)
        {
            // Embedded double quotes are doubled so each value stays inside one quoted identifier,
            // e.g. a"b becomes "a""b"; quoting also preserves the name's letter case.
            _command.CommandText = "CREATE DATABASE \"" + dbName?.Replace("\"", "\"\"") + "\" OWNER \"" + dbOwner?.Replace("\"", "\"\"") + "\"";
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
