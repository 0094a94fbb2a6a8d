/*
 * Migrates to the initiator markups version by running the shared base update against stored
 * metadata. Its Version comes from the base class.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20260213_Markups_For_Initiator : UpdateDatabaseScript
    {
        public override long Version => S20260213_Markups_For_Initiator_Base.Version;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection))
            using (var updater = new MetadataUpdater(connection))
            {
                // The synchronous Select result is wrapped in a completed Task to match the async
                // delegate the base routine expects.
                S20260213_Markups_For_Initiator_Base.UpdateAsync(
                    () => Task.FromResult(selector.Select()),
                    updater.UpdateAsync).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }
    }
}
