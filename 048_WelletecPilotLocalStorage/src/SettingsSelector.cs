/*
 * Fetches the settings collection stored under one string key in [settings] and decodes its blob
 * with ProtoSerializer. SettingsUpdater writes these rows. One command and key parameter are
 * reused across calls.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class SettingsSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramKey;

        public SettingsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [settings] WHERE key = ?"
            };
            _paramKey = new SQLiteParameter { DbType = DbType.String };
            _command.Parameters.Add(_paramKey);
        }
        
        public DSettingsCollection Select(string key)
        {
            _paramKey.Value = key;
            using (var reader = _command.ExecuteReader())
            {
                // A missing key gives null, and only the first row is read if more than one
                // matches.
                if (!reader.Read()) return null;
                var val = reader.GetValue(0) as byte[];
                // A row whose data is NULL yields null from the as cast. That row is treated as an
                // error, not as a missing key.
                if (val == null)
                    throw new SqlNullValueException();
                using (var stream = new MemoryStream(val))
                {
                    return ProtoSerializer.Deserialize<DSettingsCollection>(stream);
                }
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
