/*
 * Deletes locally stored changesets from localchangesets by their identity Guid, using one
 * reusable prepared command.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class LocalChangesetDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;

        public LocalChangesetDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [localchangesets] WHERE [identity] = ?" };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };

            _command.Parameters.Add(_paramIdentity);
        }

        /// <summary>
        /// Removes every row carrying this identity. The affected-row count is ignored, so a
        /// missing identity passes without error.
        /// </summary>
        public void Delete(Guid identity)
        {
            _paramIdentity.Value = identity;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
