/*
 * Writes one faslist row through a reused REPLACE INTO command, so the same call both adds a new
 * entry and overwrites an existing one when the row conflicts on a unique key.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListEntryRenamer : DisposableCommandBase, IDisposable
    {
        private readonly SQLiteParameter _paramFaId;
        private readonly SQLiteParameter _paramName;
        private readonly SQLiteParameter _paramDate;
        private readonly SQLiteParameter _paramWritable;
        private readonly SQLiteParameter _paramMask;

        private const string COMMAND = "REPLACE INTO [faslist] (fa_id, name, creation_date, is_writable, mask) VALUES (?, ?, ?, ?, ?)";

        public FAListEntryRenamer(SQLiteConnection connection) 
            : base(connection, COMMAND)
        {
            _paramFaId = new SQLiteParameter { DbType = DbType.Guid };
            _paramName = new SQLiteParameter { DbType = DbType.String };
            _paramDate = new SQLiteParameter { DbType = DbType.Int64 };
            _paramWritable = new SQLiteParameter { DbType = DbType.String };
            _paramMask = new SQLiteParameter { DbType = DbType.String };

            _command.Parameters.AddRange(new[] { _paramFaId, _paramName, _paramDate, _paramWritable, _paramMask });
        }

        /// <summary>
        /// Every call writes mask as an empty string, so replacing an existing row clears any mask
        /// it had; creationDate is stored as its tick count and isWritable as the text "true" or
        /// "false", the forms FAListSelector reads back.
        /// </summary>
        public async Task RenameAsync(Guid faId, string newName, DateTime creationDate, bool isWritable)
        {
            _paramFaId.Value = faId;
            _paramName.Value = newName;
            _paramDate.Value = creationDate.Ticks;
            _paramWritable.Value = isWritable ? "true" : "false";
            _paramMask.Value = string.Empty;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
