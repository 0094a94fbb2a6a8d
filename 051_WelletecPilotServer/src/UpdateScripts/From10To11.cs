/*
 * Creates the index named "indx_objects_deleted_all" and fills it from the objects table. Every
 * object that is in the recycle bin or is deleted gets an entry with the value true under its id.
 * The UPDATE text then sets SQLite's user_version.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Server;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Apply index for deleted all objects
    /// </summary>
    static class From10To11
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140620;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var creator = new IndexCreator(connection))
            {
                // The index is created before the updater writes to it, because entries are added
                // to this index by its name.
                creator.Create("indx_objects_deleted_all");
            }

            using (var selector = new ObjectsAllSelector(connection))
            {
                using (var updater = new IndexUpdater(connection))
                {
                    var objects = selector.Select();
                    foreach (var @object in objects)
                    {
                        if (@object.IsInRecycleBin || @object.IsDeleted)
                        {
                            updater.Update<bool, Guid>("indx_objects_deleted_all", true, @object.Id);
                        }
                    }
                }
            }
        }
    }
}
