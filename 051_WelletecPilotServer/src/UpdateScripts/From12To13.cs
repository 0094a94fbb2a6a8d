/*
 * Scans all objects and, for each one flagged IsDeleted, removes its true entry from
 * "indx_objects_deleted_all". Objects that are only in the recycle bin keep their entries.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Server;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Remove deleted index
    /// </summary>
    static class From12To13
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140630;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new ObjectsAllSelector(connection))
            {
                using (var remover = new IndexRemover(connection))
                {
                    var objects = selector.Select();
                    foreach (var @object in objects)
                    {
                        if (@object.IsDeleted)
                        {
                            remover.Remove<bool, Guid>("indx_objects_deleted_all", true, @object.Id);
                        }
                    }
                }
            }
        }
    }
}
