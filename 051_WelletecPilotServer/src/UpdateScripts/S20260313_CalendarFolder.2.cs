/*
 * Applies the calendar folder upgrade, which needs both metadata and object access: it gets pooled
 * selectors for reading and updaters on the connection for writing, and the core script decides
 * what to change.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20260313_CalendarFolder : DatabaseUpdateScript
{
    public override int PragmaToVersion => Core.UpdateScripts.S20260313_CalendarFolder.Version;
    
    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metadataUpdater = new MetadataUpdater(connection);
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        using var objectSelector = new ObjectSelector(connection.AsConnectionPool());
        using var objectUpdater = new ObjectUpdaterOld(connection);
        // Delegates are passed positionally, so their order must match the core signature:
        // metadata select, metadata update, object select, object update.
        await Core.UpdateScripts.S20260313_CalendarFolder.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync, objectSelector.SelectAsync, objectUpdater.UpdateAsync);
    }
}
