/*
 * Runs the IgnoreIndex2 upgrade on a SQLite database: the Core script reads metadata through the
 * selector's pooled view of the connection and writes it back through the updater.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20241209_IgnoreIndex2 : DatabaseUpdateScript
{
    /// <summary>
    /// The Core script owns this version number.
    /// </summary>
    public override int PragmaToVersion => Core.UpdateScripts.S20241209_IgnoreIndex2.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
        using (var metaUpdater = new MetadataUpdater(connection))
        {
            await Core.UpdateScripts.S20241209_IgnoreIndex2.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
        }
    }
}
