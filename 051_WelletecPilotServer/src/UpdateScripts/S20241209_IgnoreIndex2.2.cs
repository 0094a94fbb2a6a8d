/*
 * Runs the core IgnoreIndex2 metadata upgrade against this SQLite connection, reading metadata
 * through a pooled selector and writing it back through an updater on the same connection.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20241209_IgnoreIndex2 : DatabaseUpdateScript
{
    /// <summary>
    /// Taken from the core script rather than written here.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20241209_IgnoreIndex2.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metaSelector = new MetadataSelector(connection.AsConnectionPool());
        using var metaUpdater = new MetadataUpdater(connection);
        await Core.UpdateScripts.S20241209_IgnoreIndex2.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
    }
}
