/*
 * Lists every schema name in information_schema.schemata. PostgreSQL limits that view to schemas
 * the current user owns or holds a privilege on.
 */
using System.Collections.Generic;
using System.Data;
using Npgsql;
using System;

namespace Welletec.Pilot.PostgresConnector
{
    public class SchemasSelectCommand : IDisposable
    {
        private readonly NpgsqlCommand _command;

        private const string COMMAND = "SELECT schema_name FROM information_schema.schemata";

        public SchemasSelectCommand(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = COMMAND,
                CommandType = CommandType.Text
            };
        }

        /// <summary>
        /// Each call runs the query again and builds a new list. The order is the server's, since
        /// the query does not fix it.
        /// </summary>
        public List<string> Select()
        {
            var result = new List<string>();
            using (var reader = _command.ExecuteReader(CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    // Column 0 is schema_name, and ToString turns each value into a plain string.
                    result.Add(reader[0].ToString());
                }
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
