/*
 * Runs the shared core S20260611_BimRemarksAttributes script against this connection, and its
 * version number comes from that script. The metadata selector and updater are passed in as method
 * groups and are disposed once the script's task completes.
 */
using System.Threading.Tasks;
using Npgsql;
using script = Welletec.Pilot.Server.Core.UpdateScripts.S20260611_BimRemarksAttributes;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260611_BimRemarksAttributes : DatabaseUpdateScript
    {
        public override int PragmaToVersion => script.Version;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection))
            {
                await script.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
            }
        }
    }
}
