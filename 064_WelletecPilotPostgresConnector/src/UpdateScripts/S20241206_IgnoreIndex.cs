/*
 * Runs the shared script's metadata update, passing the selector's SelectAsync and the updater's
 * UpdateAsync as read and write callbacks. The target version also comes from the shared script,
 * keeping both in step.
 */
using Npgsql;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Server.Core.UpdateScripts.S20241206_IgnoreIndex;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20241206_IgnoreIndex : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Update.Version;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var metaSelector = new MetadataSelector(connection))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                await Update.UpdateAsync(metaSelector.SelectAsync, metaUpdater.UpdateAsync);
            }
        }
    }
}
