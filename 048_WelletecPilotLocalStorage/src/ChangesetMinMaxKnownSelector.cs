/*
 * Reports the smallest and largest changeset ids in changeset_list, each through its own prepared
 * command, with -1 standing for an empty table.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetMinMaxKnownSelector : IDisposable
    {
        private readonly SQLiteCommand _maxCommand;
        private readonly SQLiteCommand _minCommand;

        public ChangesetMinMaxKnownSelector(SQLiteConnection connection)
        {
            _maxCommand = new SQLiteCommand(connection) { CommandText = "SELECT MAX(id) FROM changeset_list;" };
            _minCommand = new SQLiteCommand(connection) { CommandText = "SELECT MIN(id) FROM changeset_list;" };
        }

        /// <summary>
        /// MAX over an empty table still yields one row holding NULL, so the ?? fallback, not the
        /// Read check, supplies -1 there. Ids 3, 8 and 12 give 12.
        /// </summary>
        public long SelectMax()
        {
            using (var reader = _maxCommand.ExecuteReader())
            {
                if (!reader.Read())
                    return -1;
                
                return reader.GetValue(0) as long? ?? -1;
            }
        }

        /// <summary>
        /// Same logic as SelectMax: ids 3, 8 and 12 give 3, and an empty table gives -1.
        /// </summary>
        public long SelectMin()
        {
            using (var reader = _minCommand.ExecuteReader())
            {
                if (!reader.Read())
                    return -1;

                return reader.GetValue(0) as long? ?? -1;
            }
        }

        public void Dispose()
        {
            _maxCommand.Dispose();
            _minCommand.Dispose();
        }
    }
}
