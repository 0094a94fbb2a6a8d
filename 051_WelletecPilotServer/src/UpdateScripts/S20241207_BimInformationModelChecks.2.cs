/*
 * Upgrades the database to the BIM information model checks version by giving the shared core
 * script a metadata reader, built on a pool over this connection, and a metadata writer bound to
 * the connection itself.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20241207_BimInformationModelChecks : DatabaseUpdateScript
{
    /// <summary>
    /// The version comes from the core script, so it always matches the upgrade logic being run.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20241207_BimInformationModelChecks.Version;
    
    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metadataUpdater = new MetadataUpdater(connection);
        using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
        await Core.UpdateScripts.S20241207_BimInformationModelChecks.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
    }
}
