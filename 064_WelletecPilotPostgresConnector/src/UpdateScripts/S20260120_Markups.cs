/*
 * Hooks the markups migration to PostgreSQL by giving S20260120_Markups_Base.UpdateAsync the
 * metadata read and write methods, and the base does the actual change. The version comes from
 * that base class, so both report the same number.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20260120_Markups : DatabaseUpdateScript
{
    public override int PragmaToVersion => Welletec.Pilot.Core.UpdateScripts.S20260120_Markups_Base.Version;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using MetadataUpdater metadataUpdater = new MetadataUpdater(connection);
        using MetadataSelector metadataSelector = new MetadataSelector(connection);

        await S20260120_Markups_Base.UpdateAsync(
            metadataSelector.SelectAsync,
            metadataUpdater.UpdateAsync);
    }
}
