/*
 * Reruns the core S20160310.UpdateObject conversion on stored objects that have files, then writes
 * back every stored object, including those without files.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using CoreUpdateScripts = Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20160412 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20160412; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            // The override delegates to the static overload with 10000, so that overload can also
            // be called directly with an open connection.
            PreUpdate(connection, 10000);
        }

        public static void PreUpdate(SQLiteConnection connection, int limit)
        {
            using (var selectObjects = new ObjectsAllSelectorLimit(connection))
            using (var selectIds = new ObjectsAllGuidsSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (var obj in selectObjects.EnumerateToUpdate(selectIds))
                {                    
                    if(obj.Files.Any())                    
                        CoreUpdateScripts.S20160310.UpdateObject(obj);
                    updater.Update(obj);
                }
            }
        }
    }
}
