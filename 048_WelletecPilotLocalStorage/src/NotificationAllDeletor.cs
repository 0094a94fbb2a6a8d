/*
 * Empties the notifications table in one statement, and the prepared command can be run repeatedly
 * until disposed.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class NotificationAllDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;

        public NotificationAllDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [notifications]" };
        }

        /// <summary>
        /// Running this on an already empty table is not an error.
        /// </summary>
        public void Delete()
        {
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
