/*
 * Removes the famediator row of one file, using a command bound to a connection the caller gives.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesDeleter : DisposableCommandBase
    {
        const string COMMAND = @"DELETE FROM [famediator] WHERE file_id = ?";
        private readonly SQLiteParameter _paramFileId;

        public FAMediatorFilesDeleter(SQLiteConnection connection) : base(connection, COMMAND)
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramFileId);
        }

        public async Task DeleteAsync(Guid fileId)
        {
            _paramFileId.Value = fileId;
            // An unknown file_id deletes nothing and raises no error.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
