/*
 * Renames a schema with ALTER SCHEMA, quoting both the old and the new name as identifiers.
 */
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class SchemaRenameCommand
    {
        private readonly NpgsqlConnection _connection;

        public SchemaRenameCommand(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public void RenameSchema(string oldName, string name)
        {
            // Doubling each double quote keeps the name intact inside the quoted identifier; for
            // example, a"b becomes "a""b".
            var quotedOldName = oldName?.Replace("\"", "\"\"");
            var quotedName = name?.Replace("\"", "\"\"");
            using var command = new NpgsqlCommand($@"ALTER SCHEMA ""{quotedOldName}"" RENAME TO ""{quotedName}""", _connection);
            command.ExecuteNonQuery();
        }
    }
}
