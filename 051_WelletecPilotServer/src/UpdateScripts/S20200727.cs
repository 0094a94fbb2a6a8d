/*
 * Runs the shared S20200727 update from Welletec.Pilot.Core against the main database. It supplies
 * the object selectors, the loaded metadata and a callback that writes each object through
 * ObjectUpdaterOld.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200727 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200727;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool(); using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                // Without metadata, nothing is run.
                if (metadata == null)
                    return;
                // Fully qualified because this class has the same name as the shared one.
                await Welletec.Pilot.Core.UpdateScripts.S20200727.UpdateAsync(o => objectUpdater.UpdateAsync(o), objectAllSelectorLimit, guidsSelector, metadata);
            }
        }
    }
}
