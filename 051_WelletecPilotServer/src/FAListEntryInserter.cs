/*
 * Adds one row to faslist on the given connection, converting the date to ticks and the writable
 * flag to text, and always storing an empty mask.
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
        /// Positional ? markers are bound in the order of the AddRange call below, which must stay
        /// aligned with the column list.
        /// </summary>
        private const string COMMAND = @"INSERT INTO [faslist] (fa_id, name, creation_date, is_writable, mask) VALUES (?, ?, ?, ?, ?)";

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
            _paramFaId.Value = faId;
            _paramName.Value = name;
            // Stored as an Int64 tick count in 100-nanosecond units; for example, one day after
            // DateTime.MinValue is 864,000,000,000.
            _paramDate.Value = creationDate.Ticks;
            _paramWritable.Value = isWritable ? "true" : "false";
            _paramMask.Value = string.Empty;
            // A fa_id already present violates the primary key and makes this call throw.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
