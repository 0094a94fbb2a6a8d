/*
 * Reads every value stored under a key in a named index table, returning either Guids or ints.
 * Each call builds its own command, so nothing is kept between calls and Dispose has no work to
 * do.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    class IndexSelector : IDisposable
    {
        private readonly SQLiteConnection _connection;

        public IndexSelector(SQLiteConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// As an iterator, this runs no SQL until enumeration starts. The reader stays open on the
        /// shared connection until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<Guid> SelectGuid<TKey>(string indx, TKey key)
        {
            using (var command = new SQLiteCommand(_connection))
            {
                // The ']' doubling keeps the name inside its brackets; the key is bound, never
                // spliced into the text.
                command.CommandText = $"SELECT [value] FROM [{indx?.Replace("]", "]]")}] WHERE [key] = :key";
                command.Parameters.Add(new SQLiteParameter("key", key));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        yield return reader.GetGuid(0);
                }
            }
        }

        public IEnumerable<int> SelectInt<TKey>(string indx, TKey key)
        {
            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandText = $"SELECT [value] FROM [{indx?.Replace("]", "]]")}] WHERE [key] = :key";
                command.Parameters.Add(new SQLiteParameter("key", key));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        yield return reader.GetInt32(0);
                }
            }
        }

        public void Dispose()
        {
            
        }
    }
}
