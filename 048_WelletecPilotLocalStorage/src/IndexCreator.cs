/*
 * Creates a caller-named index table of key/value pairs. The composite primary key stores each
 * pair once, and IF NOT EXISTS makes repeated calls harmless.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class IndexCreator : IDisposable
    {
        private readonly SQLiteConnection _connection;

        public IndexCreator(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public void Create(string indx)
        {
            using (var command = new SQLiteCommand(_connection))
            {
                // Doubling ] keeps the whole name inside the brackets; for example, "a]b" becomes
                // [a]]b].
                command.CommandText = $"CREATE TABLE IF NOT EXISTS [{indx?.Replace("]", "]]")}] ([key] NOT NULL, [value] NOT NULL, PRIMARY KEY ([key], [value]))";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
        }
    }
}
