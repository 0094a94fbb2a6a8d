/*
 * Applies the metadata change held in the Core script of the same name. The Core UpdateAsync
 * receives the selector's SelectAsync and the updater's UpdateAsync as delegates. This class only
 * supplies them over the main connection and takes its version number from the Core class.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260520_BimStylesTypes : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Core.UpdateScripts.S20260520_BimStylesTypes.Version;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                await Core.UpdateScripts.S20260520_BimStylesTypes.UpdateAsync(
                    metadataSelector.SelectAsync,
                    metadataUpdater.UpdateAsync);
            }
        }
    }
}
