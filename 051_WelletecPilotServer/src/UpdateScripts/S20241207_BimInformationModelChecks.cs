/*
 * Runs the BIM information model checks upgrade on a SQLite database by lending the Core script a
 * metadata reader and a metadata writer, both built on the one connection it is given.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20241207_BimInformationModelChecks : DatabaseUpdateScript
{
    /// <summary>
    /// The target version comes from the Core script's constant.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20241207_BimInformationModelChecks.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var metadataUpdater = new MetadataUpdater(connection))
        using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
        {
            // Both helpers are disposed only after the awaited update finishes.
            await Core.UpdateScripts.S20241207_BimInformationModelChecks.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }
    }
}
