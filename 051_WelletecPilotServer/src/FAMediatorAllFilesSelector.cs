/*
 * Reads every row of famediator through the connection pool and returns them as (FileId, ObjectId,
 * FaId) tuples ordered by file_id.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorAllFilesSelector : DisposableCommandQuery
    {
        private const string COMMAND = @"SELECT [file_id], [object_id], [fa_id] FROM [famediator] ORDER BY file_id";

        public FAMediatorAllFilesSelector(IConnectionPool connectionPool) : base(connectionPool, COMMAND) { }

        public async Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> SelectAsync()
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command,
                async () =>
                {
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // The list is built fully before returning, so the reader is closed by the
                        // time callers see the rows; an empty table gives an empty list.
                        var result = new List<(Guid FileId, Guid ObjectId, Guid FaId)>();
                        while (await reader.ReadAsync())
                        {
                            // The table declares all three columns NOT NULL, so direct Guid casts
                            // are used.
                            result.Add((FileId: (Guid)reader["file_id"],
                                ObjectId: (Guid)reader["object_id"],
                                FaId: (Guid)reader["fa_id"]
                                ));
                        }
                        return result;
                    }
                });
        }
    }
}
