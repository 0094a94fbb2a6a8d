/*
 * Sets the object and fa ids for a file in famediator, creating the row if it is missing, on the
 * given connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FArMediatorFilesUpdater : DisposableCommandBase
    {
        /// <summary>
        /// REPLACE deletes any row with the same file_id and inserts the new one, so an existing
        /// mapping is overwritten and a new file is added, with no error for either.
        /// </summary>
        private const string COMMAND = @"REPLACE INTO [famediator] (file_id, object_id, fa_id) VALUES (?, ?, ?)";

        private readonly SQLiteParameter _paramFileId;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramToFaId;

        public FArMediatorFilesUpdater(SQLiteConnection connection) : base(connection, COMMAND)
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid };
            _paramToFaId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.AddRange(new[] { _paramFileId, _paramObjectId, _paramToFaId });
        }

        public async Task UpdateAsync(Guid fileId, Guid objId, Guid toFaId)
        {
            _paramFileId.Value = fileId;
            _paramObjectId.Value = objId;
            _paramToFaId.Value = toFaId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
