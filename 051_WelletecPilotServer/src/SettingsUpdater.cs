/*
 * Saves a settings collection under a string key, serializing the DSettingsCollection with
 * ProtoSerializer into the data column on the connection passed to the constructor.
 * SettingsSelector reads this blob back for the same key.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class SettingsUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramKey;
    private readonly SQLiteParameter _paramData;

    public SettingsUpdater(SQLiteConnection connection)
    {
        // If key is unique, REPLACE makes saving to an existing key overwrite its collection.
        // Parameters are bound by position, so key must be added before data.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [settings] (key, data) VALUES (?, ?)" };
        _paramKey = new SQLiteParameter() { DbType = DbType.String };
        _paramData = new SQLiteParameter() { DbType = DbType.Binary };
        _command.Parameters.Add(_paramKey);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(string key, DSettingsCollection settings)
    {
        _paramKey.Value = key;

        using (var stream = new MemoryStream())
        {
            ProtoSerializer.Serialize(stream, settings);
            stream.Position = 0;
            _paramData.Value = stream.ToArray();
        }

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
