/*
 * Creates the indx_objects_deleted_all index, then gives it a true entry for each object that is
 * in the recycle bin or deleted. Objects that are neither get no entry, and the SQL script only
 * raises user_version.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From7To8
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140620;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var indexCreator = new IndexCreator(connection))
            {
                indexCreator.Create("indx_objects_deleted_all");
            }
            using (var allObjectsSelector = new ObjectsAllSelector(connection))
            using (var indexUpdater = new IndexUpdater(connection))
            {
                var objects = allObjectsSelector.Select();
                foreach (var obj in objects)
                {
                    if (!obj.IsInRecycleBin && !obj.IsDeleted)
                        continue;
                    indexUpdater.Update("indx_objects_deleted_all", true, obj.Id);
                }
            }
        }
    }
}
