/*
 * Writes a complete faslist row through one reusable command, which renames an entry by rewriting
 * all of its columns.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListEntryRenamer
        : DisposableCommandBase, IDisposable
    {
        /// <summary>
        /// REPLACE INTO removes any row that clashes on a unique key before inserting, so every
        /// column is rewritten and mask becomes empty on each call.
        /// </summary>
        private const string COMMAND = "REPLACE INTO [faslist] (fa_id, name, creation_date, is_writable, mask) VALUES (?, ?, ?, ?, ?)";
        private readonly SQLiteParameter _paramFaId;
        private readonly SQLiteParameter _paramName;
        private readonly SQLiteParameter _paramDate;
        private readonly SQLiteParameter _paramWritable;
        private readonly SQLiteParameter _paramMask;

        public FAListEntryRenamer(SQLiteConnection connection)
            : base(connection, COMMAND)
        {
            _paramFaId = new SQLiteParameter { DbType = DbType.Guid };
            _paramName = new SQLiteParameter { DbType = DbType.String };
            _paramDate = new SQLiteParameter { DbType = DbType.Int64 };
            _paramWritable = new SQLiteParameter { DbType = DbType.String };
            _paramMask = new SQLiteParameter { DbType = DbType.String };
            // The order must match the column list because the placeholders are positional.
            _command.Parameters.AddRange(new[] { _paramFaId, _paramName, _paramDate, _paramWritable, _paramMask });
        }

        public async Task RenameAsync(Guid faId, string newName, DateTime creationDate, bool isWritable)
        {
            _paramFaId.Value = faId;
            _paramName.Value = newName;
            // Stored as ticks so FAListSelector can rebuild it with new DateTime(ticks); the
            // DateTime Kind is not kept.
            _paramDate.Value = creationDate.Ticks;
            // Lowercase text that FAListSelector compares against "true" exactly.
            _paramWritable.Value = isWritable ? "true" : "false";
            _paramMask.Value = string.Empty;

            await _command.ExecuteNonQueryAsync();
        }
    }
}
