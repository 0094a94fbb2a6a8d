/*
 * Reads the metadata and passes it, together with its UserStates, the older object updater and the
 * paged and GUID object selectors, to the core S20180717.UpdateAsync. The metadata is saved after
 * that call, so changes the core makes to it are kept; the version is not raised here.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20180717 : DatabaseUpdateScript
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
