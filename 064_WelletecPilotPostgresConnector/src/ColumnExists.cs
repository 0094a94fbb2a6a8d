/*
 * Reports whether a column with the given name exists in a table with the given name, by querying
 * information_schema.columns with no schema filter, so a matching table in any visible schema
 * counts.
 */
using System;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ColumnExists
    {
        private readonly NpgsqlConnection _connection;

        public ColumnExists(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public bool CheckIfExists(string tableName, string columnName)
        {
            using var command = new NpgsqlCommand("SELECT column_name FROM information_schema.columns WHERE table_name=@tableName and column_name=@columnName", _connection);
            // A null name is sent as an empty string and so matches no row.
            command.Parameters.AddWithValue("@tableName", (object)tableName ?? string.Empty);
            command.Parameters.AddWithValue("@columnName", (object)columnName ?? string.Empty);
            var res = command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches and DBNull for a NULL value; both count
            // as not found.
            if (res == null || res == DBNull.Value)
            {
                return false;
            }

            return true;
        }
    }
}
