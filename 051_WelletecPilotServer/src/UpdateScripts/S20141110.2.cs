/*
 * Creates the tasks table, then adds the object types Task, Task_Stage and Task_Workflow to the
 * metadata wherever no type with that name exists, increments metadata.Version and saves. The
 * table is created first, and CREATE TABLE without IF NOT EXISTS fails if the table already
 * exists, which stops the script before the metadata is touched.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Data;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141110 : DatabaseUpdateScript
    {
        private const string CREATE_TASKS_TABLE_SCRIPT = @"
CREATE TABLE [tasks] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);
";
        public const string TASK = "Task";
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";

        public override int PragmaToVersion
        {
            get { return 20141110; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(CREATE_TASKS_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }

            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var metadata = await selector.SelectAsync();
                if (metadata == null)
                {
                    throw new System.Exception("Failed to read metadata.");
                }

                // Max throws on an empty Types list; new ids and sort values continue from the
                // current maxima.
                var currentTypeId = metadata.Types.Max(t => t.Id);
                var currentSort = metadata.Types.Max(t => t.Sort);
                foreach (var type in GetTaskTypes(ref currentSort, ref currentTypeId))
                {
                    if (!metadata.Types.Any(x => x.Name == type.Name))
                    {
                        metadata.Types.Add(type);
                    }
                }
                // Incremented even when all three types already exist.
                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
        }

        /// <summary>
        /// Advances both counters once per type, before any name check, so a skipped type still
        /// uses up its numbers. Example: max Id 40 and max Sort 12 give Task 41/13, Task_Stage
        /// 42/14 and Task_Workflow 43/15; if Task already exists, id 41 stays unused.
        /// </summary>
        public static IEnumerable<MType> GetTaskTypes(ref int currentSort, ref int lastTypeId)
        {
            return new List<MType>
                       {
                           new MType {Title = TASK, Name = TASK, Sort = ++currentSort, Id = ++ lastTypeId, Kind = TypeKind.ObjectType},
                           new MType {Title = "Task Stage", Name = TASK_STAGE, Sort = ++currentSort, Id = ++ lastTypeId, Kind = TypeKind.ObjectType},
                           new MType {Title = "Task Workflow", Name = TASK_WORKFLOW, Sort = ++currentSort, Id = ++ lastTypeId, Kind = TypeKind.ObjectType}
                       };
        }
    }
}
