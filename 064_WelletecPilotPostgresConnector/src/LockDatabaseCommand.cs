/*
 * Locks every base table in the schema that LoadSchema picks. It first lists that schema's tables
 * from information_schema.tables, then runs one LOCK TABLE statement that names them all, on the
 * same connection. With no mode given, PostgreSQL takes ACCESS EXCLUSIVE. PostgreSQL also accepts
 * LOCK TABLE only inside a transaction block and holds the locks until that transaction ends.
 */
using System.Collections.Generic;
using System.Data;
using Npgsql;
using System;

namespace Welletec.Pilot.PostgresConnector
{
    public class LockDatabaseCommand : IDisposable
    {
        private readonly NpgsqlConnection _connection;
        private readonly NpgsqlCommand _selectCommand;
        private readonly NpgsqlCommand _lockCommand;

        public LockDatabaseCommand(NpgsqlConnection connection)
        {
            _connection = connection;
            _selectCommand = new NpgsqlCommand { Connection = connection };
            _selectCommand.CommandText = @"SELECT table_name FROM information_schema.tables WHERE table_schema=@schema AND table_type='BASE TABLE';";
            _lockCommand = new NpgsqlCommand { Connection = connection };
        }

        public virtual void LockDatabase()
        {
            string schema = (new LoadSchema(_connection)).Load();
            NpgsqlParameter parameter = new NpgsqlParameter("@schema", NpgsqlTypes.NpgsqlDbType.Text);
            parameter.Value = schema;
            _selectCommand.Parameters.Add(parameter);

            List<string> tableNames = new List<string>();
            using (var reader = _selectCommand.ExecuteReader(CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    // Each entry becomes the quoted schema, a dot and the bare table name; for
                    // example, schema s and table t give "s".t.
                    tableNames.Add($"\"{schema}\".{reader.GetString(0)}");
                }
            }
            // The names are joined with commas so that one statement locks all tables at once.
            string lockTablesSql = string.Join(", ", tableNames);
            _lockCommand.CommandText = "lock table " + lockTablesSql + ";";
            _lockCommand.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _selectCommand.Dispose();
            _lockCommand.Dispose();
        }
    }
}
