/*
 * Runs the shared core 20180717 migration over the main database's metadata and objects, then
 * saves the metadata. The core routine receives the metadata, the older-format object update
 * method as a delegate, the paged and GUID-listing object selectors, and the metadata's user
 * states. The metadata is written only after that routine completes, so anything it changes in the
 * metadata is persisted by the final update.
 */
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20180717 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20180717;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metaStorage = new MetadataSelector(connectionPool))
            using (var metaUpdater = new MetadataUpdater(connection))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var selectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            {
                var meta = await metaStorage.SelectAsync();
                await Welletec.Pilot.Core.UpdateScripts.S20180717.UpdateAsync(meta, objectUpdater.UpdateAsync, selectorLimit, guidsSelector, meta.UserStates);
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
