/*
 * Migrates to version 20211125 by passing this database's object selector and updater methods to
 * the shared core script of the same name. It blocks until that asynchronous work finishes,
 * because PreUpdate is synchronous.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20211125 : UpdateDatabaseScript
    {
        public override long Version => 20211125;

        public override void PreUpdate(System.Data.SQLite.SQLiteConnection connection)
        {
            using (var selector = new ObjectSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                // GetAwaiter().GetResult() rethrows the original exception rather than wrapping it
                // in an AggregateException.
                Welletec.Pilot.Core.UpdateScripts.S20211125.UpdateObjectsAsync(selector.SelectAsync, updater.UpdateAsync).GetAwaiter().GetResult();
            }
        }
    }
}
