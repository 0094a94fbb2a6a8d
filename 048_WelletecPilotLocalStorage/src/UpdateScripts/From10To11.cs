/*
 * Walks every stored object and, for each one whose IsDeleted check passes, passes its id to the
 * index remover for indx_objects_deleted_all with the value true; the UPDATE script then only sets
 * the SQLite user_version stamp.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From10To11
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140630;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new ObjectsAllSelector(connection))
            using (var updater = new IndexRemover(connection))
            {
                foreach (DObject obj in selector.Select())
                {
                    if (obj.IsDeleted())
                        updater.Remove("indx_objects_deleted_all", true, obj.Id);
                }
            }
        }
    }
}
