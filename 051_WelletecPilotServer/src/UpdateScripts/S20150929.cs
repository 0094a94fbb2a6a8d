/*
 * Sets a version flag attribute on every stored object of the Task type, then drops a fixed list
 * of index tables, bringing the database to version 20150929. SetIsVersionToTasksAsync reads the
 * metadata to find the Task type, enumerates all objects and loads each task's parent. A task
 * whose parent is also a task gets 1, any other task gets 0, and each task is written back. The
 * cleanup SQL runs only after that pass completes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150929 : DatabaseUpdateScript
    {
        /// <summary>
        /// Each statement uses IF EXISTS, so a database lacking some of these tables does not make
        /// the script fail.
        /// </summary>
        public const string CLEANUP_SCRIPT =
            @"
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

        #region OldAttributes
        static class OldSystemAttributes
        {
            public const string TASK_IS_VERSION = "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD";
        }
        #endregion

        #region OldTypes
        public const string TASK = "Task";
       #endregion

        public override int PragmaToVersion
        {
            get
            {
                return 20150929;
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Awaited in sequence, so the attribute pass finishes before the tables are dropped.
            await SetIsVersionToTasksAsync(connection);
            await ExecuteSqlAsync(connection, CLEANUP_SCRIPT);
        }

        private static async Task SetIsVersionToTasksAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            List<MType> types;
            using(var metaStorage = new MetadataSelector(connectionPool))
            {
                var meta = await metaStorage.SelectAsync();
                if (meta == null)
                    throw new Exception("Failed to read metadata.");
                types = meta.Types;
            }

            // Without a type named Task no object is touched, but the cleanup in the caller still
            // runs.
            var taskType = types.FirstOrDefault(t => t.Name == TASK);
            if (taskType == null)
                return;

            using (var storage = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectSelector= new ObjectSelectorOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // Objects are streamed through the enumerator, which is given the guid selector,
                // no cancellation and a 10000 argument; objects of other types are skipped.
                foreach (var selectedObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    if (selectedObject.TypeId != taskType.Id)
                        continue;

                    var parent = await objectSelector.SelectAsync(selectedObject.ParentId);
                    // A parent that cannot be loaded is treated like a non-task parent: the task
                    // gets 0.
                    if (parent == null)
                    {
                        selectedObject.Attributes[OldSystemAttributes.TASK_IS_VERSION] = (DValue)Convert.ToInt32(false);
                        await objectUpdater.UpdateAsync(selectedObject);
                        continue;
                    }

                    // Convert.ToInt32 maps true to 1 and false to 0, so a task under another task
                    // stores 1 and a task under a folder or other type stores 0.
                    if (parent.TypeId == taskType.Id)
                        selectedObject.Attributes[OldSystemAttributes.TASK_IS_VERSION] = (DValue)Convert.ToInt32(true);
                    else
                        selectedObject.Attributes[OldSystemAttributes.TASK_IS_VERSION] = (DValue)Convert.ToInt32(false);
                    // Every task is written, including those whose flag value did not change.
                    await objectUpdater.UpdateAsync(selectedObject);
                }
            }
        }
    }
}
