/*
 * Passes metadata and object readers and writers, all built on one SQLite connection, to the core
 * calendar-root routine as select and update delegates. The target version is the core script's
 * Version constant.
 */
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.Core.UpdateScripts;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20251029_CreateCalendarRoot : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Core.UpdateScripts.S20251029_CreateCalendarRoot.Version;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var metadataUpdater = new MetadataUpdater(connection);
            using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
            // Readers use a pool view of the connection, while writers take the connection itself,
            // as in the other scripts here.
            using var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool());
            using var objectUpdater = new ObjectUpdaterOld(connection);

            await Core.UpdateScripts.S20251029_CreateCalendarRoot.UpdateAsync(
                metadataSelector.SelectAsync,
                metadataUpdater.UpdateAsync,
                objectSelector.SelectAsync,
                objectUpdater.UpdateAsync);
        }
    }
}
