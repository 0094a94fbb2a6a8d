/*
 * Runs the CalendarFolder upgrade on a SQLite database, where the Core step changes objects as
 * well as metadata. It receives a reader and a writer for each, all tied to one connection, with
 * objects read by ObjectSelector and written by ObjectUpdaterOld.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20260313_CalendarFolder : DatabaseUpdateScript
{
    public override int PragmaToVersion => Core.UpdateScripts.S20260313_CalendarFolder.Version;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using (var metadataUpdater = new MetadataUpdater(connection))
        using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
        using (var objectSelector = new ObjectSelector(connection.AsConnectionPool()))
        using (var objectUpdater = new ObjectUpdaterOld(connection))
        {
            // Arguments go by position: metadata read, metadata write, object read, object write.
            await Core.UpdateScripts.S20260313_CalendarFolder.UpdateAsync(
                metadataSelector.SelectAsync,
                metadataUpdater.UpdateAsync,
                objectSelector.SelectAsync,
                objectUpdater.UpdateAsync);
        }
    }
}
