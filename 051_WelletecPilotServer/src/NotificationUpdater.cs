/*
 * Writes a user's notification row on the connection passed to the constructor. The row is keyed
 * by the user id, with the DNotificationChangeset serialized by ProtoSerializer as the data blob.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class NotificationUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramData;

    public NotificationUpdater(SQLiteConnection connection)
    {
        // REPLACE makes this an upsert when id is unique. A user who already has a row, say id 42,
        // gets that row overwritten, while a user without one gets a new row.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [notifications] (id, data) VALUES (?, ?)" };
        _paramId = new SQLiteParameter { DbType = DbType.Int32 };
        _paramData = new SQLiteParameter { DbType = DbType.Binary };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(int userId, DNotificationChangeset notification)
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
