/*
 * Adapts the server-core calendar-root migration to PostgreSQL by passing it method groups for
 * reading and writing metadata and objects. Its target version is read from the core script's
 * Version constant, so the two share one number. The four helpers use the same connection and are
 * disposed after the awaited call finishes.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20251029_CreateCalendarRoot: DatabaseUpdateScript
{
    public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20251029_CreateCalendarRoot.Version;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using MetadataUpdater metadataUpdater = new MetadataUpdater(connection);
        using MetadataSelector metadataSelector = new MetadataSelector(connection);
        using ObjectSelectorOld objectSelector = new ObjectSelectorOld(connection);
        using ObjectUpdaterOld objectUpdater = new ObjectUpdaterOld(connection);

        // The core routine takes the delegates by position: metadata reader, metadata writer,
        // object reader, object writer.
        await Welletec.Pilot.Server.Core.UpdateScripts.S20251029_CreateCalendarRoot.UpdateAsync(
            metadataSelector.SelectAsync,
            metadataUpdater.UpdateAsync,
            objectSelector.SelectAsync,
            objectUpdater.UpdateAsync);
    }
}
