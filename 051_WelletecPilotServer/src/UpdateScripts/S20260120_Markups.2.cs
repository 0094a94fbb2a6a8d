/*
 * Runs the core markups upgrade, giving it a metadata select delegate from a selector on a pool
 * built from this connection and an update delegate that writes through the connection directly.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20260120_Markups : DatabaseUpdateScript
{
    /// <summary>
    /// Version number comes from the core base script.
    /// </summary>
    public override int PragmaToVersion => Welletec.Pilot.Core.UpdateScripts.S20260120_Markups_Base.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metadataUpdater = new MetadataUpdater(connection);
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        await Welletec.Pilot.Core.UpdateScripts.S20260120_Markups_Base.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
    }
}
