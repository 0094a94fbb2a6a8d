/*
 * Returns the number of rows in the SQLite history_items table with a single COUNT query.
 */
using System.Data.SQLite;
using System;

namespace PostgresMigration
{
    /// <summary>
    /// Selects count of history items
    /// </summary>
    public class HistoryCountSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public HistoryCountSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT Count(1) FROM [history_items]"
            };
        }

        public int Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                // COUNT returns exactly one row, holding 0 for an empty table, so the first Read
                // succeeds and column 0 holds the total.
                reader.Read();

                return reader.GetInt32(0);
            }
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
