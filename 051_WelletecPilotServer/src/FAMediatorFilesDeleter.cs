/*
 * Removes the famediator row for one file id on the given connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesDeleter : DisposableCommandBase
    {
        private const string COMMAND = @"DELETE FROM [famediator] WHERE file_id = ?";

        private readonly SQLiteParameter _paramFileId;

        public FAMediatorFilesDeleter(SQLiteConnection connection) : base(connection, COMMAND)
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramFileId);
        }

        public async Task DeleteAsync(Guid fileId)
        {
            // A file id with no row deletes nothing and does not throw; since file_id is the
            // primary key, at most one row is removed.
            _paramFileId.Value = fileId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
