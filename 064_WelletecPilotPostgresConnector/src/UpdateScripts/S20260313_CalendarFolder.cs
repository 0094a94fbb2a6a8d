/*
 * Adapts the server-core calendar-folder migration to PostgreSQL, passing metadata and object read
 * and write methods in the order the core routine expects. The target version is taken from the
 * core script, and all helpers share the connection until the call completes.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20260313_CalendarFolder: DatabaseUpdateScript
{
    public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20260313_CalendarFolder.Version;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using MetadataUpdater metadataUpdater = new MetadataUpdater(connection);
        using MetadataSelector metadataSelector = new MetadataSelector(connection);
        using ObjectSelector objectSelector = new ObjectSelector(connection);
        using ObjectUpdaterOld objectUpdater = new ObjectUpdaterOld(connection);

        await Welletec.Pilot.Server.Core.UpdateScripts.S20260313_CalendarFolder.UpdateAsync(
            metadataSelector.SelectAsync,
            metadataUpdater.UpdateAsync,
            objectSelector.SelectAsync,
            objectUpdater.UpdateAsync);
    }
}
