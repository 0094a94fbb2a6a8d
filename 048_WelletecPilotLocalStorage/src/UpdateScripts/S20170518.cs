/*
 * Migration step for version 20170518 that delegates all work to the core S20170518 UpdateAsync,
 * handing it single-object select and update methods plus the batched selector.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20170518 : UpdateDatabaseScript
    {
        public override long Version => 20170518;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectSelectorLimit = new ObjectsAllSelectorLimit(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                // GetAwaiter().GetResult() blocks until the async pass ends, so PreUpdate returns
                // only after its writes. Exceptions surface directly rather than wrapped in
                // AggregateException.
                Welletec.Pilot.Core.UpdateScripts.S20170518.UpdateAsync(objectSelector.SelectAsync, updater.UpdateAsync, objectSelectorLimit)
                    .GetAwaiter().GetResult();
            }
        }
    }
}
