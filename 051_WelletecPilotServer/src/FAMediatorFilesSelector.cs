/*
 * Returns every famediator row for one fa id as (FileId, ObjectId, FaId) tuples ordered by
 * file_id, through the connection pool.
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
        private readonly SQLiteParameter _paramFaId;
        private const string COMMAND = @"SELECT [file_id], [object_id], [fa_id] FROM [famediator] where fa_id = @fa_id ORDER BY file_id";

        public FAMediatorFilesSelector(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
            _paramFaId = new SQLiteParameter(DbType.Guid);
            _paramFaId.ParameterName = "@fa_id";
            _command.Parameters.Add(_paramFaId);
        }

        public async Task<IReadOnlyList<(Guid FileId, Guid ObjectId, Guid FaId)>> SelectAsync(Guid faId)
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command,
                async () =>
                {
                    _paramFaId.Value = faId;
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // Rows are collected fully before returning so the reader can close; an fa
                        // id with no files gives an empty list, and FaId in every tuple equals the
                        // argument.
                        var result = new List<(Guid FileId, Guid ObjectId, Guid FaId)>();
                        while (await reader.ReadAsync())
                        {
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
