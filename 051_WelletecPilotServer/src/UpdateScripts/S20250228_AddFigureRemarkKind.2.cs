/*
 * Runs the core upgrade that adds the figure remark kind, passing it a metadata read delegate from
 * a pooled selector and a write delegate bound directly to this connection.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts;

class S20250228_AddFigureRemarkKind : DatabaseUpdateScript
{
    /// <summary>
    /// Version number is owned by the core script.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20250228_AddFigureRemarkKind.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var metaSelector = new MetadataSelector(connection.AsConnectionPool());
        using var metaUpdater = new MetadataUpdater(connection);
        await Core.UpdateScripts.S20250228_AddFigureRemarkKind.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
    }
}
