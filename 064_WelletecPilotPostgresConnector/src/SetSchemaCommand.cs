/*
 * Sets the session search_path to one schema, passed as a single-quoted literal with embedded
 * quotes doubled, so later unqualified names on this connection resolve in that schema.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class SetSchemaCommand
    {
        private readonly NpgsqlConnection _connection;

        public SetSchemaCommand(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public async Task ExecuteAsync(string schema)
        {
            using (var cmd = new NpgsqlCommand("SET search_path TO '" + schema?.Replace("'", "''") + "'", _connection))
            {
                // The setting lasts for the session, unless it was made inside a transaction that
                // is rolled back.
                await cmd.ExecuteNonQueryAsync();
            }
        }
    }
}
