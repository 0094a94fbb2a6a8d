/*
 * Looks up the changeset id recorded for one object in the last_object_changeset table. One
 * prepared command and its parameter are reused across calls until Dispose.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetByObjectIdSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ChangesetByObjectIdSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT [changeset_id] FROM [last_object_changeset] WHERE [object_id] = ?" };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Guid };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns 0 when no row exists for the object and also when the stored value is NULL or
        /// not an Int64, so callers cannot tell those cases apart.
        /// </summary>
        public long Select(Guid objectId)
        {
            _paramId.Value = objectId;
            using (var reader = _command.ExecuteReader())
            {
                if (reader.Read())
                    return reader.GetValue(0) as long? ?? 0;
            }

            return 0;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
