/*
 * Adds one notification row for a user. The user id becomes the row id, and the
 * DNotificationChangeset, serialized by ProtoSerializer, becomes the data blob. Serialization
 * finishes and the stream is disposed before the command runs.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class NotificationInserter : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramData;
        
    public NotificationInserter(SQLiteConnection connection)
    {
        // This is a plain INSERT, unlike the REPLACE in NotificationUpdater. If id is a unique
        // key, inserting for a user who already has a row throws instead of overwriting it.
        _command = new SQLiteCommand(connection) { CommandText = "INSERT INTO [notifications] (id, data) VALUES (?, ?)" };
        _paramId = new SQLiteParameter { DbType = DbType.Int32 };
        _paramData = new SQLiteParameter { DbType = DbType.Binary };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramData);
    }

    public async Task InsertAsync(int userId, DNotificationChangeset notification)
    {
        _paramId.Value = userId;

        using (var stream = new MemoryStream())
        {
            ProtoSerializer.Serialize(stream, notification);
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
