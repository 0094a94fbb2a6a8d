/*
 * Applies the core BimStylesTypes metadata change to the main database by passing it the
 * selector's read and the updater's write as delegates. The version is read from the core class,
 * so both always carry the same number. Both helpers are disposed only after the awaited update
 * finishes.
 */
using Welletec.Pilot.Core;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260520_BimStylesTypes : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20260520_BimStylesTypes.Version;

        public override async Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            using var metadataUpdater = new MetadataUpdater(connection);
            using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
            await Welletec.Pilot.Server.Core.UpdateScripts.S20260520_BimStylesTypes.UpdateAsync(
                metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }      
    }
}
