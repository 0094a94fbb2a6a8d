/*
 * Adds a Task_Folder object type to the metadata unless a type with that name already exists,
 * increments metadata.Version, saves, and then drops the tasks table. The metadata is saved before
 * the drop, so a failing DROP leaves the metadata change already written; plain DROP TABLE raises
 * an error when the table is absent.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Data;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141125 : DatabaseUpdateScript
    {
        public const string DROP_TASKS_SCRIPT = @"DROP TABLE [tasks];";
        public const string TASK_FOLDER = "Task_Folder";

        public override int PragmaToVersion
        {
            get { return 20141125; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var metadata = await selector.SelectAsync();
                if (metadata == null)
                {
                    throw new System.Exception("Failed to read metadata.");
                }

                // Max throws on an empty Types list.
                var currentTypeId = metadata.Types.Max(t => t.Id);
                var currentSort = metadata.Types.Max(t => t.Sort);

                foreach (var type in GetTaskFolderTypes(ref currentSort, ref currentTypeId))
                {
                    if (!metadata.Types.Any(x => x.Name == type.Name))
                    {
                        metadata.Types.Add(type);
                    }
                }
                // Incremented whether or not Task_Folder was added.
                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
            using (var command = new SQLiteCommand(DROP_TASKS_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Takes its id and sort from the counters the same way the task types do: with max Id 43
        /// and max Sort 15, Task_Folder gets Id 44 and Sort 16.
        /// </summary>
        public static IEnumerable<MType> GetTaskFolderTypes(ref int currentSort, ref int lastTypeId)
        {
            return new []
                       {
                           new MType {Title = "Task Folder", Name = TASK_FOLDER, Sort = ++currentSort, Id = ++ lastTypeId, Kind = TypeKind.ObjectType}
                       };
        }
    }
}
