/*
 * Saves a settings collection under a string key in [settings], serializing its Dto to a protobuf
 * blob that SettingsSelector decodes. REPLACE lets a later save overwrite a row that clashes on a
 * unique key. The command and both parameters are reused until Dispose.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class SettingsUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramKey;
        private readonly SQLiteParameter _paramData;

        public SettingsUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [settings] (key, data) VALUES (?, ?)"
            };
            _paramKey = new SQLiteParameter { DbType = DbType.String };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            _command.Parameters.Add(_paramKey);
            _command.Parameters.Add(_paramData);
        }

        public void Update(string key, INSettingsCollection settings)
        {
            // The key comes from the caller rather than from the settings object, so the same
            // collection can be stored under more than one key.
            _paramKey.Value = key;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, settings.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            // The statement runs only once both parameters are bound, so if serialization throws,
            // nothing is written.
            _command.ExecuteNonQuery();
        }


        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
