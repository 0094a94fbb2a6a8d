/*
 * Applies the Markups upgrade to a SQLite database, taking its version and logic from
 * S20260120_Markups_Base and passing it a metadata reader and writer on the one connection.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20260120_Markups : DatabaseUpdateScript
{
    public override int PragmaToVersion => S20260120_Markups_Base.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var metadataUpdater = new MetadataUpdater(connection))
        using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
        {
            // Returns only when the base script's update has completed.
            await S20260120_Markups_Base.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }
    }
}
