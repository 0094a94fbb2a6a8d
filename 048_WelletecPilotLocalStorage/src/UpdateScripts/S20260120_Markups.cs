/*
 * Migrates to the markups version by running the shared base update against stored metadata. It
 * takes its Version from the base class, so both sides use the same number.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20260120_Markups : UpdateDatabaseScript
    {
        public override long Version => S20260120_Markups_Base.Version;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection))
            using (var updater = new MetadataUpdater(connection))

            {
                // The synchronous Select result is wrapped in a completed Task to fit the base
                // routine's asynchronous selector delegate.
                S20260120_Markups_Base.UpdateAsync(
                    () => Task.FromResult(selector.Select()),
                    updater.UpdateAsync).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }
    }
}
