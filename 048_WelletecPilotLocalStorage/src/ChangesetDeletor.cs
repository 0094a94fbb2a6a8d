/*
 * Removes one changeset by id from both changeset_list and changeset_values. The two commands
 * share one parameter object, so a single assignment in Delete feeds both.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetDeletor : IDisposable
    {
        private readonly SQLiteCommand _commandList;
        private readonly SQLiteCommand _commandValue;
        private readonly SQLiteParameter _paramIdentity;

        public ChangesetDeletor(SQLiteConnection connection)
        {
            _commandList = new SQLiteCommand(connection) { CommandText = "PRAGMA foreign_keys = ON; DELETE FROM [changeset_list] WHERE [id] = ? " };
            _commandValue = new SQLiteCommand(connection) { CommandText = "PRAGMA foreign_keys = ON; DELETE FROM [changeset_values] WHERE [id] = ? " };

            _paramIdentity = new SQLiteParameter
            {
                DbType = System.Data.DbType.Int64
            };

            _commandList.Parameters.Add(_paramIdentity);
            _commandValue.Parameters.Add(_paramIdentity);
        }

        /// <summary>
        /// Deletes the list row first, then every value row carrying the same id.
        /// </summary>
        public void Delete(long id)
        {
            _paramIdentity.Value = id;

            _commandList.ExecuteNonQuery();
            _commandValue.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _commandList.Dispose();
            _commandValue.Dispose();
        }
    }
}
