/*
 * Looks up the object id and fa id recorded for one file id in famediator, running through the
 * connection pool.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFileSelector : DisposableCommandQuery
    {
        private const string COMMAND = @"SELECT [file_id], [object_id], [fa_id] FROM [famediator] WHERE file_id = ?";

        private readonly SQLiteParameter _paramFileId;

        public FAMediatorFileSelector(IConnectionPool connectionPool) : base(connectionPool, COMMAND) 
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramFileId);
        }

        /// <summary>
        /// file_id is the primary key, so at most one row matches.
        /// </summary>
        public async Task<(Guid ObjectId, Guid FaId)> SelectAsync(Guid fileId)
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command,
                async () =>
                {
                    _paramFileId.Value = fileId;
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        if (!await reader.ReadAsync())
                            return default;

                        return (ObjectId: (Guid)reader["object_id"],
                                FaId: (Guid)reader["fa_id"]
                                );
                    }
                });
        }
    }
}
