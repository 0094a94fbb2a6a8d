/*
 * Reads every faslist entry into a list of tuples, running the reader inside the connection pool's
 * command execution.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class FAListSelector : DisposableCommandQuery
    {
        private const string COMMAND = "SELECT [fa_id], [name], [creation_date], [is_writable] FROM [faslist]";

        public FAListSelector(IConnectionPool connectionPool) 
            : base(connectionPool, COMMAND)
        {
        }

        public async Task<IReadOnlyList<(Guid faId, string name, DateTime creationDate, bool isWritable)>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var result = new List<(Guid faId, string name, DateTime creationDate, bool isWritable)>();
                // Any exception while reading, including a failed cast, ends the loop quietly and
                // the rows gathered so far are returned; with no rows the list is empty, never
                // null.
                try
                {
                    using var reader = await _command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Columns are decoded in the forms FAListEntryRenamer writes: ticks become
                        // a DateTime of unspecified kind, and is_writable is true only for the
                        // exact text "true".
                        var faId = (Guid) reader["fa_id"];
                        string name = reader["name"] as string;
                        long creationDate = (long) reader["creation_date"];
                        string isWritable = reader["is_writable"] as string;
                        result.Add((faId, name, new DateTime(creationDate), isWritable == "true"));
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
