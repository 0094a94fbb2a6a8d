/*
 * Adds key/value pairs to named index tables. It caches one REPLACE command per table name so that
 * repeated writes to the same index reuse it. Dispose releases every cached command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class IndexUpdater : IDisposable
    {
        private readonly SQLiteConnection _connection;
        private readonly Dictionary<string, SQLiteCommand> _commands = new Dictionary<string, SQLiteCommand>();

        public IndexUpdater(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public void Update<TKey, TValue>(string indx, TKey key, TValue value)
        {
            SQLiteCommand command;
            // The cache is keyed by the name as passed, before ] is doubled. A new name builds and
            // stores its command once; later calls only rebind the values.
            if (!_commands.TryGetValue(indx, out command))
            {
                command = new SQLiteCommand($"REPLACE INTO [{indx.Replace("]", "]]")}] (key, value) VALUES (:key, :value)", _connection);
                command.Parameters.AddRange(new[] { new SQLiteParameter("key"), new SQLiteParameter("value") });
                _commands.Add(indx, command);
            }

            // These parameters carry no DbType, so the provider types them from the values given.
            command.Parameters["key"].Value = key;
            command.Parameters["value"].Value = value;
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            foreach (var command in _commands.Values)
                command.Dispose();
        }
    }
}
