/*
 * Binds file, object and fa ids to a three-placeholder statement supplied by a subclass and
 * executes it on the given connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesAdderBase : DisposableCommandBase
    {
        private readonly SQLiteParameter _paramFileId;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramToFaId;

        /// <summary>
        /// The command text must have exactly three ? markers in file, object, fa order, matching
        /// the AddRange order below.
        /// </summary>
        public FAMediatorFilesAdderBase(SQLiteConnection connection, string command) : base(connection, command)
        {
            _paramFileId = new SQLiteParameter { DbType = DbType.Guid };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid };
            _paramToFaId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.AddRange(new[] { _paramFileId, _paramObjectId, _paramToFaId });
        }

        public async Task AddAsync(Guid fileId, Guid objId, Guid toFaId)
        {
            _paramFileId.Value = fileId;
            _paramObjectId.Value = objId;
            _paramToFaId.Value = toFaId;
            // What a duplicate file_id does depends on the subclass text: an error or a skipped
            // row.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
