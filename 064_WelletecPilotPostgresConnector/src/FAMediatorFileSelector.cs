/*
 * Looks up the famediator row for one file_id and returns its object_id and fa_id as a tuple.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAMediatorFileSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT file_id, object_id, fa_id FROM famediator WHERE file_id = @fileId";

        private readonly NpgsqlParameter _paramFileId;

        public FAMediatorFileSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFileId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@fileId" };
            _command.Parameters.Add(_paramFileId);
        }

        public async Task<(Guid objId, Guid toFaId)> SelectAsync(Guid fileId)
        {
            _paramFileId.Value = fileId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                // With no matching row the default tuple is returned, with both fields Guid.Empty,
                // so callers must read that pair as "not found".
                if (!await reader.ReadAsync())
                {
                    return default;
                }
                // Only the first row is read, even if several match.
                return ((Guid)reader["object_id"], (Guid)reader["fa_id"]);
            }
        }
    }
}
