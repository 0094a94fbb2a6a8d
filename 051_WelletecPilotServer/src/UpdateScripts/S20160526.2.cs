using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20160526
    {
        public const string UPDATE = "PRAGMA user_version = 20160526;";

        public const string TASK = "Task";

        public static async Task PreUpdateAsync(SQLiteConnection connection)
        {
            await SetDateOfStartToTasksAsync(connection);
        }

        private static async Task SetDateOfStartToTasksAsync(SQLiteConnection connection)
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
            // Without a "Task" type nothing is changed.
            if (taskType == null)
                return;

            using (var storage = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                foreach (var selectedObject in storage.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {                    
                    DValue isVersion;
                    // Objects of other types, and tasks that carry no is-version attribute, are
                    // left untouched.
                    if (selectedObject.TypeId == taskType.Id && selectedObject.Attributes.TryGetValue(OldSystemAttributes.TASK_IS_VERSION, out isVersion))
                    {
                        // A task flagged as a version (value 1) gets no start date of its own.
                        if (isVersion.IntValue == Convert.ToInt32(true))
                        {
                            continue;
                        }

                        DValue state;
                        // A task with no state attribute is processed the same way as a running
                        // one.
                        if (!selectedObject.Attributes.TryGetValue(OldSystemAttributes.TASK_STATE, out state) || IsTaskRunning(state))
                        {
                            DObject lastAssignedVersion = null;
                            // Children are scanned in stored order and the last one in state 1
                            // wins; example: children in states 1, 2, 1 select the third.
                            foreach (var taskVersionChildId in selectedObject.Children)
                            {
                                var versionChild = await objectSelector.SelectAsync(taskVersionChildId.ObjectId);

                                // Children that cannot be loaded are skipped and do not clear an
                                // earlier match.
                                if (versionChild == null)
                                    continue;

                                DValue versionState;
                                if (versionChild.Attributes.TryGetValue(OldSystemAttributes.TASK_STATE, out versionState) && versionState.IntValue == 1L)
                                {
                                    lastAssignedVersion = versionChild;
                                }
                            }

                            // If no child is in state 1, the task is not written back.
                            if (lastAssignedVersion != null)
                            {
                                selectedObject.Attributes[OldSystemAttributes.TASK_DATE_OF_START] = lastAssignedVersion.Created;
                            
                                await objectUpdater.UpdateAsync(selectedObject);

                                lastAssignedVersion = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// States 0, 1 and 3 count as not running; any other value, such as 2, counts as running.
        /// </summary>
        private static bool IsTaskRunning(DValue state)
        {
            return state.IntValue != 0L && state.IntValue != 3L && state.IntValue != 1L;
        }

        private static class OldSystemAttributes
        {
            public const string TASK_IS_VERSION = "TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD";
            public const string TASK_STATE = "TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22";
            public const string TASK_DATE_OF_START = "DateOfStart_697B8750-588C-4D70-8BCB-0F0D2BFDDEF0";
        }
    }
}
