/*
 * Runs a shared core metadata update on the main database, giving it read and write methods that
 * both act on the given connection.
 */
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20241206_IgnoreIndex : DatabaseUpdateScript
{
    public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20241206_IgnoreIndex.Version;
    
    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        // The selector sees the connection through a pool wrapper, and both objects stay alive
        // until the awaited update finishes.
        using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
        using (var metaUpdater = new MetadataUpdater(connection))
            await Welletec.Pilot.Server.Core.UpdateScripts.S20241206_IgnoreIndex.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
    }
}
