/*
 * Lists the key of every row in [settings], lazily, so the query runs and the reader stays open
 * only while the caller enumerates. GetString expects the keys to be stored as text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class SettingsAllKeysSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public SettingsAllKeysSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT key FROM [settings]"
            };
        }

        public IEnumerable<string> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return reader.GetString(0);
            }
        }
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
