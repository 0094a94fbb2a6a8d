/*
 * Applies the shared core S20260520_BimStylesTypes script to this database, taking the version
 * number from that script. It gives the script this connection's metadata select and update
 * methods, and both helpers are disposed after the script finishes.
 */
using System.Threading.Tasks;
using Npgsql;
using script = Welletec.Pilot.Server.Core.UpdateScripts.S20260520_BimStylesTypes;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20260520_BimStylesTypes : DatabaseUpdateScript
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
