/*
 * Sets the famediator row of one file whether or not the row exists yet, using a command bound to
 * a connection the caller gives.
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
        /// REPLACE deletes any existing row with the same file_id and then inserts the new one. For
        /// example, a file stored under fa_id A and updated with B ends up with a single row under
        /// B. A file that is not yet present is simply inserted.
        /// </summary>
        const string COMMAND = @"REPLACE INTO [famediator] (file_id, object_id, fa_id) VALUES (?, ?, ?)";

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
            (_paramFileId.Value, _paramObjectId.Value, _paramToFaId.Value) = (fileId, objId, toFaId);
            await _command.ExecuteNonQueryAsync();
        }
    }
}
