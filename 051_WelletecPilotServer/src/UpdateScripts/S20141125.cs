/*
 * Adds the Task_Folder system type to the metadata, raises Version and saves, and then drops the
 * tasks table. The metadata is saved before the drop, so a failure while reading or saving leaves
 * the table in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141125 : DatabaseUpdateScript
    {
        public const string TASK_FOLDER = "Task_Folder";

        /// <summary>
        /// There is no IF EXISTS, so the script errors when the tasks table is absent.
        /// </summary>
        public const string DROP_TASKS_SCRIPT = "DROP TABLE [tasks];";

        public override int PragmaToVersion => 20141125;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await selector.SelectAsync();
                if (meta == null) throw new Exception("Failed to read metadata.");

                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);

                // Id and sort continue from the current maxima, and the type is skipped if its
                // name already exists. Example: with max id 43 and max sort 15, it gets id 44 and
                // sort 16.
                var taskFolderTypes = GetTaskFolderTypes(ref currentSort, ref lastTypeId);
                foreach (var type in taskFolderTypes)
                {
                    if (meta.Types.Any(x => x.Name == type.Name)) continue;
                    meta.Types.Add(type);
                }
                meta.Version++;
                await updater.UpdateAsync(meta);
            }

            using (var command = new SQLiteCommand(DROP_TASKS_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Returns a one-element array and advances each ref counter by exactly one.
        /// </summary>
        public static IEnumerable<MType> GetTaskFolderTypes(ref int currentSort, ref int lastTypeId)
        {
            return new[]
            {
                new MType
                {
                    Title = "Task Folder", 
                    Name = TASK_FOLDER,
                    Sort = ++currentSort, 
                    Id = ++lastTypeId,
                    Kind = TypeKind.System
                },
            };
        }
    }
}
