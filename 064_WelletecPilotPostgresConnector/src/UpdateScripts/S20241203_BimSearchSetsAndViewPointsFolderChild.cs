/*
 * Applies the shared metadata change by passing the metadata selector's read method and the
 * metadata updater's write method as callbacks. The shared logic decides what changes, while all
 * database access stays on this connection and the target version comes from the shared script.
 */
using Npgsql;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Server.Core.UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20241203_BimSearchSetsAndViewPointsFolderChild : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Update.Version;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection))
            {
                await Update.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
            }
        }
    }
}
