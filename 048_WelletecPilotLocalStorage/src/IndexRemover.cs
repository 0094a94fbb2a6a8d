/*
 * Deletes matching key/value rows from per-index SQLite tables, caching one DELETE command per
 * table name so later removals only rebind parameters; disposing releases every cached command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    internal class IndexRemover : IDisposable
    {
        private readonly SQLiteConnection _connection;
        private readonly Dictionary<string, SQLiteCommand> _commands = new Dictionary<string, SQLiteCommand>();

        public IndexRemover(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public void Remove<TKey, TValue>(string indx, TKey key, TValue value)
        {
            SQLiteCommand command;
            if (!_commands.TryGetValue(indx, out command))
            {
                // Any "]" in the table name is doubled so it stays inside the bracketed
                // identifier, e.g. "a]b" becomes [a]]b].
                command = new SQLiteCommand($"DELETE FROM [{indx?.Replace("]", "]]")}] WHERE [key] = :key AND [value] = :value", _connection);
                command.Parameters.AddRange(
                    new[]
                    {
                        new SQLiteParameter("key"),
                        new SQLiteParameter("value"),
                    });
                _commands.Add(indx, command);
            }

            // Each call overwrites the cached command's parameters before running it.
            command.Parameters["key"].Value = key;
            command.Parameters["value"].Value = value;
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            // The connection passed to the constructor is not disposed here.
            foreach (var command in _commands.Values)
                command.Dispose();
        }
    }
}
