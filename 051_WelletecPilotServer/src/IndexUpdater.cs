/*
 * Writes key/value rows into named index tables. It prepares one REPLACE command per table name,
 * caches it, and runs it again with new parameter values on later calls. Dispose frees the cached
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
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
            if (!_commands.TryGetValue(indx, out command))
            {
                // SQLite's REPLACE deletes any row that breaks a uniqueness constraint and then
                // inserts the new row. Without such a constraint it only inserts.
                command = new SQLiteCommand($"REPLACE INTO [{indx.Replace("]", "]]")}] (key, value) VALUES (:key, :value)", _connection);
                command.Parameters.AddRange(new[] { new SQLiteParameter("key"), new SQLiteParameter("value") });
                _commands.Add(indx, command);
            }
            command.Parameters["key"].Value = key;
            command.Parameters["value"].Value = value;
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            // The commands are disposed here, but the connection passed in stays open.
            foreach (var command in _commands.Values) 
                command.Dispose();
        }
    }
}
