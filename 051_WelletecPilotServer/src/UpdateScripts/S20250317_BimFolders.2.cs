/*
 * Applies the core BIM folders upgrade by wiring the metadata selector and updater for this
 * connection into it; the core script decides what metadata changes and saves it through the
 * update delegate.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20250317_BimFolders : DatabaseUpdateScript
{
    /// <summary>
    /// Shared with the core script.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20250317_BimFolders.Version;
    
    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metadataUpdater = new MetadataUpdater(connection);
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        await Core.UpdateScripts.S20250317_BimFolders.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
    }
}
