/*
 * Sets LastChange to -1 on every stored object whose OldRelations list is non-empty and writes
 * back only those objects. Objects with no old relations, and null entries from the enumeration,
 * are left alone.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20170615 : UpdateDatabaseScript
   {
        public override long Version => 20170615;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var selectObjects = new ObjectsAllSelectorLimit(connection))
            using (var selectIds = new ObjectsAllGuidsSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (var obj in selectObjects.EnumerateToUpdate(selectIds))
                {
                    if (obj != null && obj.OldRelations.Any())
                    {
                        obj.LastChange = -1;
                        updater.Update(obj);
                    }
                }
            }
        }
    }
}
