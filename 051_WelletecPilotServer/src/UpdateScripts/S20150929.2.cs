/*
 * Marks each object of the metadata type named "Task" with an integer is-version flag, then drops
 * a fixed set of index tables. UpdateMainAsync always runs the flagging pass before the cleanup
 * SQL. The flagging pass reads the type list once through a MetadataSelector. It then walks all
 * objects via EnumerateToUpdate in batches of 10000, loads each task's parent with
 * ObjectSelectorOld and writes the task back with ObjectUpdaterOld. A task counts as a version
 * only when its parent is itself a task.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150929 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150929; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await SetIsVersionToTasksAsync(connection);
            await ExecuteSqlAsync(connection, CLEANUP_SCRIPT);
        }

        private static async Task SetIsVersionToTasksAsync(SQLiteConnection connection)
        {
            // The selectors read through a pool wrapped around this connection, while the updater
            // is handed the connection directly.
            var pool = connection.AsConnectionPool();
            List<MType> types;
            using (var metaStorage = new MetadataSelector(pool))
            {
                var meta = await metaStorage.SelectAsync();
                // A null metadata result aborts the whole update with an exception rather than
                // being treated as an empty type list.
                if (meta == null)
                    throw new Exception("Failed to read metadata.");
                types = meta.Types;
            }

            var taskType = types.FirstOrDefault(t => t.Name == TASK);
            // With no "Task" type there is nothing to flag, so this returns and UpdateMainAsync
            // still goes on to the cleanup script.
            if (taskType == null)
                return;
           
            using (var storage = new ObjectsAllSelectorLimitOld(pool))
            using (var objectSelector = new ObjectSelectorOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {   
                // Every object is visited, but only those whose TypeId equals the task type's Id
                // are changed and written.
                foreach (var selectedObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    if (selectedObject.TypeId == taskType.Id)
                    {
                        var parent = await objectSelector.SelectAsync(selectedObject.ParentId);
                        // A task whose parent cannot be loaded gets 0 and is saved at once.
                        if (parent == null)
                        {
                            selectedObject.Attributes[OldSystemAttributes.TASK_IS_VERSION] = Convert.ToInt32(false);
                            await objectUpdater.UpdateAsync(selectedObject);
                            continue;
                        }

                        // Example: a task under another task gets Convert.ToInt32(true), which is
                        // 1; a task under an object of any other type gets 0.
                        if (parent.TypeId == taskType.Id)
                        {
                            selectedObject.Attributes[OldSystemAttributes.TASK_IS_VERSION] = Convert.ToInt32(true);
                        }
                        else
                        {
                            selectedObject.Attributes[OldSystemAttributes.TASK_IS_VERSION] = Convert.ToInt32(false);
                        }

                        await objectUpdater.UpdateAsync(selectedObject);
                    }
                }
            }
        }

        /// <summary>
        /// IF EXISTS lets this run without error whether some, all or none of these tables are
        /// still present.
        /// </summary>
        public const string CLEANUP_SCRIPT = @"
DROP TABLE IF EXISTS [indx_objects_deleted_initiator_person];
DROP TABLE IF EXISTS [indx_objects_deleted_initiator_position];
DROP TABLE IF EXISTS [indx_objects_deleted_datetime];
DROP TABLE IF EXISTS [indx_objects_deleted];
DROP TABLE IF EXISTS [indx_objects_deleted_all];
DROP TABLE IF EXISTS [indx_full_text_search];
DROP TABLE IF EXISTS [indx_objects_context];
DROP TABLE IF EXISTS [indx_project_items];
DROP TABLE IF EXISTS [indx_types];
DROP TABLE IF EXISTS [indx_tasks_by_position];
DROP TABLE IF EXISTS [indx_tasks_by_initiator];
DROP TABLE IF EXISTS [indx_tasks_by_state];
DROP TABLE IF EXISTS [indx_tasks_by_deadline];
DROP TABLE IF EXISTS [indx_tasks_by_copy];
";

        public const string TASK = "Task";

        private static class OldSystemAttributes
        {
            public const string TASK_IS_VERSION = "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD";
        }
    }
}
