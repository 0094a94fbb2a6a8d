/*
 * Finds the highest changeset id in changeset_values that lists a given object, computed from the
 * value rows rather than from last_object_changeset.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class MaxChangesetByObjectIdSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public MaxChangesetByObjectIdSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT MAX(id) FROM [changeset_values] WHERE [object_id] = ?" };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Guid };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// MAX yields NULL when the object appears nowhere, and the ?? turns that into 0. Rows for
        /// changesets 4 and 7 give 7.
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
