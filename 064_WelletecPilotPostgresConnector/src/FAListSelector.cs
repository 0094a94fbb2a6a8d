/*
 * Loads every row of faslist as a tuple of id, name, creation date and writable flag, with no
 * filter.
 */
using System.Collections.Generic;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAListSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT fa_id, name, creation_date, is_writable FROM faslist";

        public FAListSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        public async Task<IReadOnlyList<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>> SelectAsync()
        {
            var result = new List<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                // The query has no ORDER BY, so rows arrive in the server's order. An empty table
                // gives an empty list.
                while (await reader.ReadAsync())
                {
                    var id = (Guid)reader["fa_id"];
                    // The as-cast turns a NULL name into null. The other three columns are cast
                    // directly and would throw on NULL.
                    var name = reader["name"] as string;
                    var date = (DateTime)reader["creation_date"];
                    var isWr = (bool)reader["is_writable"];
                    result.Add((id, name, date, isWr));
                }
            }
            return result;
        }
    }
}
