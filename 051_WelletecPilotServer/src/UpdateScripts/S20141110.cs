/*
 * Creates the tasks table, then adds the system types Task, Task_Stage and Task_Workflow to the
 * metadata and saves it with Version raised by one. New ids and sort positions continue from the
 * current maxima. A type whose name already exists is skipped.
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

        public override int PragmaToVersion => 20141110;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // CREATE TABLE has no IF NOT EXISTS, so it errors if a tasks table already exists, and
            // the metadata step then never runs.
            using (var command = new SQLiteCommand(CREATE_TASKS_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var meta = await selector.SelectAsync();
                if (meta == null) throw new Exception("Failed to read metadata.");

                // Max throws on an empty Types list, so metadata with no types stops the script
                // here.
                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);

                // GetTaskTypes advances both counters through ref. A type that is later skipped
                // still uses up its id and sort value.
                var taskTypes = GetTaskTypes(ref currentSort, ref lastTypeId);
                foreach (var type in taskTypes)
                {
                    if (meta.Types.Any(x => x.Name == type.Name)) continue;
                    meta.Types.Add(type);
                }
                meta.Version++;
                await updater.UpdateAsync(meta);
            }
        }

        public static IEnumerable<MType> GetTaskTypes(ref int currentSort, ref int lastTypeId)
        {
            // Initializers run in list order. With max id 40 and max sort 12, this yields Task
            // 41/13, Task_Stage 42/14 and Task_Workflow 43/15.
            return new List<MType>
            {
                new MType
                {
                    Title = TASK, 
                    Name = TASK,
                    Sort = ++currentSort, 
                    Id = ++lastTypeId,
                    Kind = TypeKind.System
                },
                new MType
                {
                    Title = "Task Stage", 
                    Name = TASK_STAGE,
                    Sort = ++currentSort, 
                    Id = ++lastTypeId,
                    Kind = TypeKind.System
                },
                new MType
                {
                    Title = "Task Workflow",
                    Name = TASK_WORKFLOW,
                    Sort = ++currentSort, 
                    Id = ++lastTypeId,
                    Kind = TypeKind.System
                }
            };
        }
    }
}
