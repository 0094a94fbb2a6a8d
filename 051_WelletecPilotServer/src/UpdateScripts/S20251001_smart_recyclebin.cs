/*
 * Runs the smart recycle bin upgrade on a SQLite database. Three pooled selectors read metadata,
 * single objects by id and the last changeset id, and three connection-bound updaters write
 * metadata, objects and changesets. Each is wrapped in a lambda and handed to the shared base
 * script, which decides what to read and write. Changesets are written by a private helper that
 * serializes them and replaces rows by id.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20251001_smart_recyclebin : DatabaseUpdateScript
{
   /// <summary>
   /// The version here is a literal rather than a Core constant.
   /// </summary>
   public override int PragmaToVersion => 20251001;

   public override async Task UpdateMainAsync(SQLiteConnection connection)
   {
      using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
      using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
      using (var lastChangesetSelector = new LastChangesetSelector(connection.AsConnectionPool()))
      using (var objectUpdater = new ObjectUpdaterOld(connection))
      using (var metadataUpdater = new MetadataUpdater(connection))
      using (var changesetUpdater = new ChangesetUpdaterOld(connection))
      {
         await Pilot.Core.UpdateScripts.S20251001_smart_recycle_bin_base.UpdateAsync(
            () => metadataSelector.SelectAsync(),
            (id) => objectSelector.SelectAsync(id),
            () => lastChangesetSelector.SelectIdAsync(),
            (metadata) => metadataUpdater.UpdateAsync(metadata),
            (obj) => objectUpdater.UpdateAsync(obj),
            (changeset) => changesetUpdater.UpdateAsync(changeset));
      }
   }

   /// <summary>
   /// Holds one command whose three parameters are overwritten on each call, so calls must not
   /// overlap.
   /// </summary>
   private class ChangesetUpdaterOld : IDisposable
   {
      private readonly SQLiteCommand _command;
      private readonly SQLiteParameter _paramId;
      private readonly SQLiteParameter _paramIdentity;
      private readonly SQLiteParameter _paramData;
      
      public ChangesetUpdaterOld(SQLiteConnection connection)
      {
         // Positional ? placeholders bind in the order the parameters are added below, so the Add
         // calls must stay id, identity, data. REPLACE overwrites any row that has the same id.
         _command = new SQLiteCommand(connection) {CommandText = "REPLACE INTO [changesets] (id, identity, data) VALUES (?,?,?)"};
         _paramId = new SQLiteParameter {DbType = System.Data.DbType.Int64};
         _paramIdentity = new SQLiteParameter {DbType = System.Data.DbType.Guid};
         _paramData = new SQLiteParameter {DbType = System.Data.DbType.Binary};
         
         _command.Parameters.Add(_paramId);
         _command.Parameters.Add(_paramIdentity);
         _command.Parameters.Add(_paramData);
      }
      
      public async Task UpdateAsync(DChangeset changeset)
      {
         _paramId.Value = changeset.Id;
         _paramIdentity.Value = changeset.Identity;
         using (var stream = new MemoryStream())
         {
            // The data column holds the whole changeset as serialized bytes, and id and identity
            // are also kept as separate columns.
            ProtoSerializer.Serialize(stream, changeset);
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
}
