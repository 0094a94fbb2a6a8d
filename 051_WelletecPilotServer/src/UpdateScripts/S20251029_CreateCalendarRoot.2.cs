/*
 * Passes read and write methods for metadata and for objects, all bound to the main connection, as
 * four delegates to a shared core routine; the version number comes from that core class.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Data;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20251029_CreateCalendarRoot : DatabaseUpdateScript
{
    public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20251029_CreateCalendarRoot.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        // Updaters use the connection directly while selectors get a pool view of it; all four are
        // disposed after the awaited call.
        using var metadataUpdater = new MetadataUpdater(connection);
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        using var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool());
        using var objectUpdater = new ObjectUpdaterOld(connection);
        
        await Welletec.Pilot.Server.Core.UpdateScripts.S20251029_CreateCalendarRoot.UpdateAsync(
            metadataSelector.SelectAsync,
            metadataUpdater.UpdateAsync,
            objectSelector.SelectAsync,
            objectUpdater.UpdateAsync);
    }
}
