/*
 * Upserts a famediator row: it inserts the file, object and fa ids, or, when a row with that
 * file_id already exists, replaces that row's object_id and fa_id.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FArMediatorFilesUpdater : DisposableCommandBase
    {
        /// <summary>
        /// ON CONFLICT (file_id) relies on a unique index or constraint on file_id, and excluded is
        /// the row that was proposed for insertion. Example: with an existing row (F, O1, A1),
        /// calling UpdateAsync(F, O2, A2) leaves the single row (F, O2, A2).
        /// </summary>
        private const string COMMAND = @"INSERT INTO famediator (file_id, object_id, fa_id) VALUES (@fileId, @objectId, @faId) ON CONFLICT (file_id) DO UPDATE SET file_id = excluded.file_id, object_id = excluded.object_id, fa_id = excluded.fa_id";

        private readonly NpgsqlParameter _paramFileId;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramToFaId;

        public FArMediatorFilesUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFileId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@fileId" };
            _paramObjectId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@objectId" };
            _paramToFaId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@faId" };

            _command.Parameters.AddRange(new[] { _paramFileId, _paramObjectId, _paramToFaId });
        }

        /// <summary>
        /// The three parameters were created in the constructor; each call only sets their values
        /// before running the upsert.
        /// </summary>
        public async Task UpdateAsync(Guid fileId, Guid objId, Guid toFaId)
        {
            _paramFileId.Value = fileId;
            _paramObjectId.Value = objId;
            _paramToFaId.Value = toFaId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
