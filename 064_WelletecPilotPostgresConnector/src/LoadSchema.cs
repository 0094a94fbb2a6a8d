/*
 * Returns the first schema name from information_schema.schemata that contains "dbp" or "config",
 * or null if none does. The match is a case-sensitive substring test, and the winner depends on
 * the server's row order.
 */
using Npgsql;
using System.Linq;

namespace Welletec.Pilot.PostgresConnector
{
    public class LoadSchema
    {
        private readonly NpgsqlConnection _connection;

        public LoadSchema(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public string Load()
        {
            using (var schemaLoader = new SchemasSelectCommand(_connection))
            {
                return schemaLoader.Select().FirstOrDefault(x => x.Contains("dbp") || x.Contains("config"));
            }
        }
    }
}
