/*
 * Returns the values stored under one key in a named index table, read as either Guids or ints.
 * The table name is bracket-quoted with ] doubled, and the key is bound as a parameter rather than
 * spliced into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class IndexSelector : IDisposable
    {
        private readonly SQLiteConnection _connection;

        public IndexSelector(SQLiteConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// This is an iterator: a fresh command is built and run only once enumeration starts. The
        /// command and its reader are disposed when enumeration ends or stops early, and a key with
        /// no rows yields nothing.
        /// </summary>
        public IEnumerable<Guid> SelectGuid<TKey>(string indx, TKey key)
        {
            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandText = $"SELECT [value] FROM [{indx?.Replace("]", "]]")}] WHERE [key] = :key";
                command.Parameters.Add(new SQLiteParameter("key", key));
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        yield return reader.GetGuid(0);
            }
        }

        /// <summary>
        /// Runs the same query as SelectGuid, but GetInt32 expects the stored values to be
        /// integers.
        /// </summary>
        public IEnumerable<int> SelectInt<TKey>(string indx, TKey key)
        {
            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandText = $"SELECT [value] FROM [{indx?.Replace("]", "]]")}] WHERE [key] = :key";
                command.Parameters.Add(new SQLiteParameter("key", key));
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        yield return reader.GetInt32(0);
            }
        }

        public void Dispose()
        {
        }
    }
}
