/*
 * Streams every stored object and rewrites those with TypeId 1, setting LastChange to -1, as each
 * one is read. All other objects are left untouched.
 */
using System.Data.SQLite;
using System.Threading;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20200217 : UpdateDatabaseScript
    {
        public override long Version { get { return 20200217; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (var obj in objectsAllSelector.Enumerate(CancellationToken.None))
                {
                    if (obj.TypeId != 1) // is document
                        continue;
                    obj.LastChange = -1;
                    updater.Update(obj);
                }
            }
        }
    }
}
