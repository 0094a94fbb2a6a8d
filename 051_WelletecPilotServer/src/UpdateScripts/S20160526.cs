/*
 * Fills in the start date of running tasks from their versions. The metadata is read to find the
 * type named exactly Task, and nothing happens if that type is missing. Every object is then
 * enumerated. A task is updated only when its version flag attribute exists and is not 1, and its
 * state attribute is either absent or running. Its start date attribute then gets the Created time
 * of its last child version in state 1, and the task is saved.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using Welletec.Pilot.Core;
    using DataClasses;
    using DataModifier;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class S20160526
    {
        public const string UPDATE = "PRAGMA user_version = 20160526;";
        public const string TASK = "Task";

        public static async Task PreUpdateAsync(SQLiteConnection connection)
        {
            await SetDateOfStartToTasksAsync(connection);
        }

        static async Task SetDateOfStartToTasksAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            List<MType> types;
            using (var metaStorage = new MetadataSelector(connectionPool))
            {
                var meta = await metaStorage.SelectAsync();
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                types = meta.Types;
            }

            var taskType = types.FirstOrDefault(t => t.Name == TASK);
            if (taskType == null)
                return;

            using (var storage = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                foreach (var selectedObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None))
                {
                    if (selectedObject.TypeId != taskType.Id)
                        continue;

                    // Tasks without the version flag attribute are skipped, as are tasks whose
                    // flag equals Convert.ToInt32(true), which is 1.
                    if (!selectedObject.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out var isVersion) || isVersion.IntValue == Convert.ToInt32(true))
                        continue;

                    // A task with no state attribute is not filtered out here and still goes on to
                    // the version search.
                    if (selectedObject.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out var state))
                    {
                        if (!IsTaskRunning(state))
                            continue;
                    }

                    DObject lastAssignedVersion = null;
                    var versions = selectedObject.Children;
                    // The loop keeps overwriting the match, so the last child in Children order
                    // with state 1 wins; for child states 1, 2, 1 the third child is used.
                    // Children that cannot be loaded or that have no state attribute are ignored.
                    foreach (var child in versions)
                    {
                        var version = await objectSelector.SelectAsync(child.ObjectId);
                        if (version == null)
                            continue;

                        if (!version.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out var versionState))
                            continue;

                        if (versionState.IntValue == 1)
                            lastAssignedVersion = version;
                    }

                    if (lastAssignedVersion == null)
                        continue;

                    selectedObject.Attributes["DateOfStart_697B8750-588C-4D70-8BCB-0F0D2BFDDEF0"] = lastAssignedVersion.Created;
                    await objectUpdater.UpdateAsync(selectedObject);
                }
            }
        }

        /// <summary>
        /// State values 0, 1 and 3 count as not running; any other value, such as 2, counts as
        /// running.
        /// </summary>
        static bool IsTaskRunning(DValue state)
        {
            return state.IntValue != 0 && state.IntValue != 3 && state.IntValue != 1;
        }
    }
}
