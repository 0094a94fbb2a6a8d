/*
 * Moves the database to version 20251001 by running the shared recycle bin upgrade with six
 * delegates that read metadata, single objects and the last changeset id, and write metadata,
 * objects and changesets on this connection. Changesets are written through a private updater that
 * stores each one as a protobuf blob.
 */
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20251001_smart_recyclebin : DatabaseUpdateScript
{
    /// <summary>
    /// Fixed at 20251001 here instead of being read from the base script.
    /// </summary>
    public override int PragmaToVersion => 20251001;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool());
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        using var lastChangesetSelector = new LastChangesetSelector(connection.AsConnectionPool());
        using var objectUpdater = new ObjectUpdaterOld(connection);
        using var metadataUpdater = new MetadataUpdater(connection);
        using var changesetUpdater = new ChangesetUpdaterOld(connection);
        
        // The base script drives the upgrade; each lambda binds one read or write to this
        // connection, and the selectors and updaters are disposed when the update completes.
        await S20251001_smart_recycle_bin_base.UpdateAsync(
            () => metadataSelector.SelectAsync(),
            id => objectSelector.SelectAsync(id),
            () => lastChangesetSelector.SelectIdAsync(),
            metadata => metadataUpdater.UpdateAsync(metadata),
            obj => objectUpdater.UpdateAsync(obj),
            changeset => changesetUpdater.UpdateAsync(changeset));
    }
    
    /// <summary>
    /// Writes one changeset per call with a single command that is reused, so calls must be awaited
    /// one at a time because they share the same parameter objects.
    /// </summary>
    private class ChangesetUpdaterOld : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public ChangesetUpdaterOld(SQLiteConnection connection)
        {
            // REPLACE overwrites any row that has the same id; positional placeholders bind in the
            // order the parameters are added below: id, identity, data.
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changesets] (id, identity, data) VALUES (?,?,?)" };
            _paramId = new SQLiteParameter {DbType = DbType.Int64};
            _paramIdentity = new SQLiteParameter {DbType = DbType.Guid};
            _paramData = new SQLiteParameter {DbType = DbType.Binary};
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }
    
        public async Task UpdateAsync(DChangeset changeset)
        {
            _paramId.Value = changeset.Id;
            _paramIdentity.Value = changeset.Identity;
            // The changeset is serialized with protobuf and the whole buffer is stored as the data
            // blob.
            using (var writer = new MemoryStream())
            {
                ProtoSerializer.Serialize(writer, changeset);
                writer.Position = 0;
                _paramData.Value = writer.ToArray();
            }
            await _command.ExecuteNonQueryAsync();
        }
    
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
