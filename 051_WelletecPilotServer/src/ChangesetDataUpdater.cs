/*
 * Writes one changeset data record into changeset_data, keyed by the changeset's Identity, with
 * its Dto serialized by ProtoSerializer as the data blob. The command is tied to the connection
 * passed to the constructor, so unlike the pooled selectors it runs directly on that connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

internal class ChangesetDataUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramChangesetData;

    public ChangesetDataUpdater(SQLiteConnection connection)
    {
        // If id is a unique key, REPLACE removes the existing row with the same id before
        // inserting, so a repeat call overwrites rather than duplicates.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changeset_data] (id, data) VALUES (?, ?)" };
        _paramId = new SQLiteParameter { DbType = DbType.Guid };
        _paramChangesetData = new SQLiteParameter { DbType = DbType.Binary };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramChangesetData);
    }

    public async Task UpdateAsync(INChangesetData changeset)
    {
        _paramId.Value = changeset.Identity;
        _paramChangesetData.Value = Serialize(changeset);

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }

    protected virtual byte[] Serialize(INChangesetData changeset)
    {
        using (var stream = new MemoryStream())
        {
            ProtoSerializer.Serialize(stream, changeset.Dto);
            stream.Position = 0;
            return stream.ToArray();
        }
    }
}
