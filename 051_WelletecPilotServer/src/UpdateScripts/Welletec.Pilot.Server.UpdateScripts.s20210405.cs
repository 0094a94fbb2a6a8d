/*
 * Loads the metadata and passes it, without checking it for null, to the core s20210405 routine
 * together with a callback that saves metadata through MetadataUpdater.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class s20210405 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20210405;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                // The selector and the updater are disposed only after the core routine's task has
                // finished.
                await global::Welletec.Pilot.Core.UpdateScripts.s20210405.UpdateAsync(await metadataSelector.SelectAsync(), (m) => metadataUpdater.UpdateAsync(m));
            }

        }
    }
}
