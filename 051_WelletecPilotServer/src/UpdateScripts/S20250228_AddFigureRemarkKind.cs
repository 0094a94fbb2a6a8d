/*
 * Upgrades a SQLite database to the AddFigureRemarkKind version by handing the Core script method
 * groups for reading and for saving metadata, and all the change logic lives in that script.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20250228_AddFigureRemarkKind : DatabaseUpdateScript
{
    /// <summary>
    /// Shares the Core script's Version constant.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20250228_AddFigureRemarkKind.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
        using (var metaUpdater = new MetadataUpdater(connection))
        {
            await Core.UpdateScripts.S20250228_AddFigureRemarkKind.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
        }
    }
}
