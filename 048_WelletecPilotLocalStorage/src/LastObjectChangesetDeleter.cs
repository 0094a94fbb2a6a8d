/*
 * Removes the stored last-changeset entry for one object from last_object_changeset, binding the
 * object id through the named @objid parameter.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class LastObjectChangesetDeleter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramObjId;

        public LastObjectChangesetDeleter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [last_object_changeset] WHERE [object_id] = @objid;" };
            _paramObjId = new SQLiteParameter { DbType = System.Data.DbType.Guid, ParameterName = "@objid" };

            _command.Parameters.Add(_paramObjId);
        }

        /// <summary>
        /// An object with no entry affects no rows, and the affected-row count is discarded.
        /// </summary>
        public void Delete(Guid objectId)
        {
            _paramObjId.Value = objectId;

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
