/*
 * Deletes the rows of the notifications table whose id equals the given value. It uses a command
 * bound directly to a SQLiteConnection rather than going through the connection pool.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class NotificationDeleter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public NotificationDeleter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [notifications] WHERE id = ?"};
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _command.Parameters.Add(_paramId);
        }

        public async Task DeleteAsync(int personId)
        {
            // The value passed as personId is matched against the id column. The one parameter
            // object is reused and overwritten on each call.
            _paramId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
