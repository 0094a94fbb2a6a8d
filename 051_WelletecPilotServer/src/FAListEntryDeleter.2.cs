/*
 * Deletes the faslist row matching one fa_id, using a single command whose Guid parameter is
 * rebound on every call.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAListEntryDeleter : DisposableCommandBase, IDisposable
    {
        private readonly SQLiteParameter _paramFaId;

        private const string COMMAND = "DELETE FROM [faslist] WHERE fa_id = ?";

        public FAListEntryDeleter(SQLiteConnection connection) 
            : base(connection, COMMAND)
        {
            _paramFaId = new SQLiteParameter { DbType = DbType.Guid };

            _command.Parameters.Add(_paramFaId);
        }

        /// <summary>
        /// An id with no matching row deletes nothing and raises no error.
        /// </summary>
        public async Task DeleteAsync(Guid faId)
        {
            _paramFaId.Value = faId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
