/*
 * Applies the BimFolders upgrade to a SQLite database, giving the Core script a metadata read and
 * a metadata write on the same connection.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20250317_BimFolders : DatabaseUpdateScript
{
    public override int PragmaToVersion => Core.UpdateScripts.S20250317_BimFolders.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        // The helpers are disposed in reverse order, selector first, once the awaited update is
        // done.
        using (var metadataUpdater = new MetadataUpdater(connection))
        using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
        {
            await Core.UpdateScripts.S20250317_BimFolders.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }
    }
}
