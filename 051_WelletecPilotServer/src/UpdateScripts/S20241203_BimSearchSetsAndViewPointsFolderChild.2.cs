/*
 * Runs the Core version of this script by handing it the metadata selector's read method and the
 * updater's write method as delegates. Core decides which metadata to change, while every read and
 * write goes through the connection passed in here.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    extern alias Core;
    using Welletec.Pilot.DataClasses;
    using Core.Welletec.Pilot.Server.Core.UpdateScripts;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    internal class S20241203_BimSearchSetsAndViewPointsFolderChild : DatabaseUpdateScript
    {
        /// <summary>
        /// The version comes from the Core script's constant rather than a literal, so both scripts
        /// always report the same number.
        /// </summary>
        public override int PragmaToVersion => Core::Welletec.Pilot.Server.Core.UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild.Version;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var metadataUpdater = new MetadataUpdater(connection);
            using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
            await Core::Welletec.Pilot.Server.Core.UpdateScripts.S20241203_BimSearchSetsAndViewPointsFolderChild.UpdateAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
        }
    }
}
