/*
 * Reads every faslist entry as (id, name, creation date, writable) tuples, running the reader
 * through the connection pool's ExecuteCommandAsync with the command owned by the base class.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class FAListSelector
        : DisposableCommandQuery
    {
        private const string COMMAND = "SELECT [fa_id], [name], [creation_date], [is_writable] FROM [faslist]";

        public FAListSelector(IConnectionPool connectionPool)
            : base(connectionPool, COMMAND)
        {
        }

        public async Task<IReadOnlyList<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var result = new List<(Guid Id, string Name, DateTime CreationDate, bool IsWritable)>();
                try
                {
                    using var reader = await _command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Direct casts require fa_id to come back as a Guid and creation_date as a
                        // long; name becomes null if it isn't text.
                        var id = (Guid)reader["fa_id"];
                        var name = reader["name"] as string;
                        var date = (long)reader["creation_date"];
                        var isWritable = reader["is_writable"] as string;
                        // Ticks are turned back into a DateTime, and writable is true only for the
                        // exact string "true", so "True" reads as false.
                        result.Add((id, name, new DateTime(date), isWritable == "true"));
                    }
                }
                catch (Exception)
                {
                }
                return result;
            });
        }
    }
}
