/*
 * Deletes notification rows for one person id, using a command bound to the caller's connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class NotificationDeleter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public NotificationDeleter(SQLiteConnection connection)
        {
            // Every row whose id equals the value is removed. When none match, the statement
            // changes nothing and raises no error.
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [notifications] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _command.Parameters.Add(_paramId);
        }

        public async Task DeleteAsync(int personId)
        {
            // The parameter lives in a field reused by each call, so its value is whatever the
            // latest call set.
            _paramId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
