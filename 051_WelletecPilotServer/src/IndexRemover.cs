/*
 * Deletes one key/value row from a named index table, building a parameterized DELETE once per
 * table name and reusing it afterwards; Dispose frees those commands but not the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    class IndexRemover : IDisposable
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
                // The name is bracket-quoted with each ']' doubled, so "a]b" becomes [a]]b]; key
                // and value are bound as parameters.
                command = new SQLiteCommand($"DELETE FROM [{indx.Replace("]", "]]")}] WHERE [key] = :key AND [value] = :value", _connection);
                command.Parameters.AddRange(new[] { new SQLiteParameter("key"), new SQLiteParameter("value") });
                _commands.Add(indx, command);
            }
            // The cached command's parameters are overwritten on every call before it runs.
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
