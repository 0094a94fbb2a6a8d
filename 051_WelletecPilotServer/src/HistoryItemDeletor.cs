/*
 * Deletes history_items rows by object_id, not by their own id, so one DeleteAsync call removes
 * every history entry recorded for that object. HistoryItemSelector, by contrast, reads a single
 * entry by id. The command is bound to the connection passed to the constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class HistoryItemDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public HistoryItemDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [history_items] WHERE object_id = ?"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public async Task DeleteAsync(Guid objectId)
        {
            _paramId.Value = objectId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
