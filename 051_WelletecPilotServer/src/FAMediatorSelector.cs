/*
 * Reads famediator rows through the connection pool in three shapes: every row for one fa_id,
 * every row in the table, or the pair stored for one file. Each class builds its command once and
 * reuses it. Any parameter is set inside the callback passed to ExecuteCommandAsync, and the rows
 * are copied into a list before the reader closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesSelector : DisposableCommandQuery
    {
        /// <summary>
        /// Rows are sorted by file_id as stored, so repeated calls list the same files in the same
        /// order. A fa_id with no rows yields an empty list.
        /// </summary>
        const string COMMAND = "SELECT [file_id], [object_id], [fa_id] FROM [famediator] where fa_id = @fa_id ORDER BY file_id";
        private readonly SQLiteParameter _paramFaId;

        public FAMediatorFilesSelector(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
            _paramFaId = new SQLiteParameter(DbType.Guid) { ParameterName = "@fa_id" };
            _command.Parameters.Add(_paramFaId);
        }

        public async Task<IReadOnlyList<(Guid fileId, Guid objId, Guid _faId)>> SelectAsync(Guid faId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramFaId.Value = faId;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<(Guid fileId, Guid objId, Guid _faId)>();

                    while (await reader.ReadAsync())
                    {
                        // The direct casts need all three columns to hold Guid values, and the
                        // table creator declares each of them NOT NULL.
                        result.Add(((Guid)reader["file_id"], (Guid)reader["object_id"], (Guid)reader["fa_id"]));
                    }

                    return result;
                }
            });
        }
    }


    internal class FAMediatorAllFilesSelector : DisposableCommandQuery
    {
        /// <summary>
        /// This reads the whole table in one pass, so the list grows with the number of rows.
        /// </summary>
        const string COMMAND = "SELECT [file_id], [object_id], [fa_id] FROM [famediator] ORDER BY file_id";
       
        public FAMediatorAllFilesSelector(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
        }

        public async Task<IReadOnlyList<(Guid fileId, Guid objId, Guid _faId)>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<(Guid fileId, Guid objId, Guid _faId)>();

                    while (await reader.ReadAsync())
                    {
                        result.Add(((Guid)reader["file_id"], (Guid)reader["object_id"], (Guid)reader["fa_id"]));
                    }

                    return result;
                }
            });
        }
    }

    internal class FAMediatorFileSelector : DisposableCommandQuery
    {
        /// <summary>
        /// file_id is the table's primary key, so at most one row can match, and only the first row
        /// is read.
        /// </summary>
        const string COMMAND = "SELECT [file_id], [object_id], [fa_id] FROM [famediator] WHERE file_id = ?";
        private readonly SQLiteParameter _paramFileId;

        public FAMediatorFileSelector(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramFileId);
        }

        public async Task<(Guid objId, Guid faId)> SelectAsync(Guid fileId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramFileId.Value = fileId;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // When no row matches, both elements are default(Guid) rather than an
                    // exception or null.
                    if (!await reader.ReadAsync())
                        return (default, default);
                    return ((Guid)reader["object_id"], (Guid)reader["fa_id"]);
                }
            });
        }
    }
}
