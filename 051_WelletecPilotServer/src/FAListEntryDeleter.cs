/*
 * Deletes the faslist row for one id through a single prepared command whose Guid parameter is
 * reused. Each DeleteAsync overwrites that value, so calls on one instance must not overlap.
 * Deleting an absent id changes no rows.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListEntryDeleter
        : DisposableCommandBase, IDisposable
    {
        private const string COMMAND = "DELETE FROM [faslist] WHERE fa_id = ?";

        private readonly SQLiteParameter _paramFaId;

        public FAListEntryDeleter(SQLiteConnection connection)
            : base(connection, COMMAND)
        {
            _paramFaId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramFaId);
        }

        public async Task DeleteAsync(Guid faId)
        {
            _paramFaId.Value = faId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
