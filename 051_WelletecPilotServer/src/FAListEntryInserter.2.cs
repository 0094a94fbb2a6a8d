/*
 * Inserts one row into faslist, using a command with five positional parameters bound to a
 * connection the caller gives.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListEntryInserter : DisposableCommandBase
    {
        /// <summary>
        /// The ? placeholders are bound by position, so the order of parameters in AddRange below
        /// must match this column list.
        /// </summary>
        const string COMMAND = "INSERT INTO [faslist] (fa_id, name, creation_date, is_writable, mask) VALUES (?, ?, ?, ?, ?)";
        private readonly SQLiteParameter _paramFaId;
        private readonly SQLiteParameter _paramName;
        private readonly SQLiteParameter _paramDate;
        private readonly SQLiteParameter _paramWritable;
        private readonly SQLiteParameter _paramMask;

        public FAListEntryInserter(SQLiteConnection connection) : base(connection, COMMAND)
        {
            _paramFaId = new SQLiteParameter { DbType = DbType.Guid };
            _paramName = new SQLiteParameter { DbType = DbType.String };
            _paramDate = new SQLiteParameter { DbType = DbType.Int64 };
            _paramWritable = new SQLiteParameter { DbType = DbType.String };
            _paramMask = new SQLiteParameter { DbType = DbType.String };
            _command.Parameters.AddRange(new[] { _paramFaId, _paramName, _paramDate, _paramWritable, _paramMask });
        }

        public async Task InsertAsync(Guid faId, string name, DateTime creationDate, bool isWritable)
        {
            (_paramFaId.Value, _paramName.Value, _paramDate.Value, _paramWritable.Value) = (faId, name, creationDate.Ticks, isWritable ? "true" : "false");
            _paramMask.Value = string.Empty;

            // A fa_id that already exists breaks the primary key that FAListCreator declares, so
            // the insert throws.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
