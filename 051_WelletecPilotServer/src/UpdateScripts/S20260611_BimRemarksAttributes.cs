/*
 * Runs the Core script of the same name against the main database. It passes the metadata
 * selector's SelectAsync and the updater's UpdateAsync as delegates and disposes both afterwards.
 * The version number comes from the Core class, not a literal.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260611_BimRemarksAttributes : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Core.UpdateScripts.S20260611_BimRemarksAttributes.Version;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                await Core.UpdateScripts.S20260611_BimRemarksAttributes.UpdateAsync(
                    metadataSelector.SelectAsync,
                    metadataUpdater.UpdateAsync);
            }
        }
    }
}
