/*
 * Appends three FileType types, Task, Task_Stage and Task_Workflow, to the stored metadata,
 * numbering them after the current highest Id and Sort. It then increments the metadata Version
 * and saves it. The UPDATE text creates a tasks table with a GUID key and a BLOB column, and sets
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
    /// Add Task types
    /// </summary>
    static class From15To16
    {
        public const string UPDATE = @"
CREATE TABLE [tasks] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);
PRAGMA user_version = 20141110;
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
                    // Max over an empty type list throws, so at least one existing type is
                    // required.
                    int lastTypeId = meta.Types.Max(t => t.Id);
                    var currentSortingFromDatabase = meta.Types.Max(t => t.Sort);

                    meta.Types.AddRange(GetTaskTypes(ref currentSortingFromDatabase, ref lastTypeId));

                    meta.Version++;
                    updater.Update(meta);
                }
            }
        }

        /// <summary>
        /// Each new type takes the next value of both counters, in list order. Example: with
        /// highest Id 20 and Sort 7, the types get Ids 21, 22, 23 and Sort 8, 9, 10, and the
        /// caller's variables end at 23 and 10.
        /// </summary>
        public static IEnumerable<MType> GetTaskTypes(ref int currentSort, ref int lastTypeId)
        {
            var dTypes = new List<MType>
            {
                new MType { Title = "Task", Name = "Task", Sort = ++currentSort,Id = ++lastTypeId,Kind = TypeKind.FileType},
                new MType { Title = "Task Stage", Name = "Task_Stage", Sort = ++currentSort, Id = ++lastTypeId,Kind = TypeKind.FileType},
                new MType { Title = "Task Workflow", Name = "Task_Workflow", Sort = ++currentSort,Id = ++lastTypeId,Kind = TypeKind.FileType},
            };

            return dTypes;
        }
    }
}
