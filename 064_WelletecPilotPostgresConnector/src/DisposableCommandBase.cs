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
        /// With useSchema the command text holds {0} where the schema name goes; it is filled with
        /// the quoted name of the schema the connection works in (see GetSchemaName).
        /// </summary>
        protected DisposableCommandBase(NpgsqlConnection connection, string command, bool useSchema)
            : this(connection, useSchema ? string.Format(command, GetSchemaName(connection, true)) : command)
        {
        }

        /// <summary>
        /// The schema the open connection works in: the first schema of its search_path that
        /// exists (current_schema()), else the server schema that LoadSchema finds. Quoted, the
        /// name comes back as an SQL identifier in double quotes, as schema names such as
        /// "dbp1.2.3" need when joined into a statement.
        /// </summary>
        public static string GetSchemaName(NpgsqlConnection connection, bool quoted)
        {
            string schema;
            using (var command = new NpgsqlCommand("SELECT current_schema()", connection))
                schema = command.ExecuteScalar() as string;
            if (string.IsNullOrEmpty(schema))
                schema = new LoadSchema(connection).Load();
            if (string.IsNullOrEmpty(schema))
                throw new InvalidOperationException("The connection has no schema to work in");
            return quoted ? "\"" + schema.Replace("\"", "\"\"") + "\"" : schema;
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
