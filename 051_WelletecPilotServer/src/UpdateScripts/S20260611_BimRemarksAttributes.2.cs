/*
 * Applies the core BimRemarksAttributes metadata change to the main database through the
 * selector's read and the updater's write, passed as delegates. Its version comes from the core
 * class, so the two always agree.
 */
using Welletec.Pilot.Core;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260611_BimRemarksAttributes : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20260611_BimRemarksAttributes.Version;

        public override async Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            using var metadataUpdater = new MetadataUpdater(connection);
            using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
            await Welletec.Pilot.Server.Core.UpdateScripts.S20260611_BimRemarksAttributes.UpdateAsync(
                metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }      
    }
}
