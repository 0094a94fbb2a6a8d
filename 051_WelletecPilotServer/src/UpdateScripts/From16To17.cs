/*
 * Adds one FileType type, Task_Folder, numbered after the highest existing Id and Sort, then
 * increments the metadata Version and saves it. The UPDATE text drops the tasks table and sets
 * user_version.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Add TaskFolder type
    /// </summary>
    static class From16To17
    {
        public const string UPDATE = @"
DROP TABLE [tasks];
PRAGMA user_version = 20141125;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            {
                using (var selector = new MetadataSelector(connection))
                {
                    var meta = selector.Select();
                    if (meta == null)
                        return;
                    // Both maximums need at least one existing type; on an empty list Max throws.
                    int lastTypeId = meta.Types.Max(t => t.Id);
                    var currentSortingFromDatabase = meta.Types.Max(t => t.Sort);

                    meta.Types.AddRange(GetTaskFolderTypes(ref currentSortingFromDatabase, ref lastTypeId));

                    meta.Version++;
                    updater.Update(meta);
                }
            }
        }

        /// <summary>
        /// Numbering works like the task types of the previous step. With highest Id 23 and Sort
        /// 10, the folder type gets Id 24 and Sort 11, and both ref arguments are left at those
        /// values.
        /// </summary>
        public static IEnumerable<MType> GetTaskFolderTypes(ref int currentSort, ref int lastTypeId)
        {
            var dTypes = new List<MType>
            {
                new MType { Title = "Task Folder", Name = "Task_Folder", Sort = ++currentSort, Id = ++lastTypeId,Kind = TypeKind.FileType},
            };

            return dTypes;
        }
    }

}
