/*
 * Rewrites BIM metadata by passing the selector's read method and the updater's write method to
 * the shared core routine, which drives the whole read-transform-write pass over this connection.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using System.Data.SQLite;
    using System.Threading.Tasks;
    using Welletec.Pilot.Server.Core.UpdateScripts;

    internal class S20241203_BimSearchSetsAndViewPointsFolderChild : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Core.UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild.Version;
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                await Core.UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild.UpdateAsync(
                    metadataSelector.SelectAsync,
                    metadataUpdater.UpdateAsync);
            }
        }
    }
}
