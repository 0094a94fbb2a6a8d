/*
 * Deletes one stored notification by its Guid id, reusing one prepared command with a positional
 * parameter.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class NotificationDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;

        public NotificationDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [notifications] WHERE [id] = ?" };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };

            _command.Parameters.Add(_paramIdentity);
        }

        /// <summary>
        /// An id with no stored notification deletes nothing and raises no error, as the
        /// affected-row count is ignored.
        /// </summary>
        public void Delete(Guid id)
        {
            _paramIdentity.Value = id;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
