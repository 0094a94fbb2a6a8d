/*
 * Creates a schema with the given name, written as a double-quoted identifier with embedded quotes
 * doubled, so case, dots and other characters are kept.
 */
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class SchemaCreateCommand
    {
        private readonly NpgsqlConnection _connection;

        public SchemaCreateCommand(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public void CreateSchema(string name)
        {
            using var command = new NpgsqlCommand(@"CREATE SCHEMA """ + name?.Replace("\"", "\"\"") + @"""", _connection);
            command.ExecuteNonQuery();
        }
    }
}
