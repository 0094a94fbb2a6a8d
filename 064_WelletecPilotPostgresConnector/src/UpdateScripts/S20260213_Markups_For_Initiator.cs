/*
 * Hooks the initiator-markups migration to PostgreSQL by passing metadata read and write methods
 * to S20260213_Markups_For_Initiator_Base, and takes its target version from that class's Version
 * constant.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20260213_Markups_For_Initiator : DatabaseUpdateScript
{
    public override int PragmaToVersion => S20260213_Markups_For_Initiator_Base.Version;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using MetadataUpdater metadataUpdater = new MetadataUpdater(connection);
        using MetadataSelector metadataSelector = new MetadataSelector(connection);

        await S20260213_Markups_For_Initiator_Base.UpdateAsync(
            metadataSelector.SelectAsync,
            metadataUpdater.UpdateAsync);
    }
}
