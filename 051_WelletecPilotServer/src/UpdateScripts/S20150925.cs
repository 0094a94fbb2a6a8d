/*
 * Sets the DateOfCompletion attribute on Task objects from their child tasks. The script loads the
 * metadata to find the type named "Task", then walks every object. A Task whose version flag is
 * false and whose state passes the check gets the earliest Created time among its qualifying child
 * tasks. It is written back only when such a child exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150925 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150925; }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            await SetDateOfCompletionToTasks(connection);
        }

        /// <summary>
        /// Throws if the metadata cannot be read, and returns without changes when there is no Task
        /// type.
        /// </summary>
        private static async System.Threading.Tasks.Task SetDateOfCompletionToTasks(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            List<MType> types;
            using (var selector = new MetadataSelector(pool))
            {
                DMetadata metadata = await selector.SelectAsync();
                if (metadata == null)
                    throw new Exception("Failed to read metadata.");
                types = metadata.Types;
            }
            var TaskType = types.FirstOrDefault(t => t.Name == @"Task");
            if (TaskType == null)
                return;
            using(var objectsAllSelectorLimit = new ObjectsAllSelectorLimitOld(pool))
            using(var objectsAllGuidsSelector = new ObjectsAllGuidsSelector(pool))
            using(var objectSelector = new ObjectSelectorOld(pool))
            using(var objectUpdater = new ObjectUpdaterOld(connection))
            {
                foreach (var v in objectsAllSelectorLimit.EnumerateToUpdate(objectsAllGuidsSelector, CancellationToken.None, 10000))
                {
                    DValue isVersion;
                    // Convert.ToInt32(false) is 0, so only objects whose version attribute holds 0
                    // are handled.
                    if(v.TypeId == TaskType.Id && v.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out isVersion) && isVersion.IntValue == ((Convert.ToInt32(false))))
                    {
                        DValue taskState;
                        // A task that has a state is handled only if that state is Unloaded (5, State.Completed now); a
                        // task with no state attribute is still handled.
                        if(v.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out taskState) && taskState.IntValue != ((long)State.Completed))
                            continue;
                        DateTime? date = null;
                        // The completion date is the earliest Created time among child tasks that
                        // are Completed or Unloaded (4 and 5, State.OnValidation and State.Completed now).
                        foreach(var id in v.OldChildren.Tasks)
                        {
                            // A child that cannot be loaded, or that has no state attribute, is
                            // skipped.
                            var task = await objectSelector.SelectAsync(id);
                            DValue taskStateValue;
                            if (task != null && task.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out taskStateValue) &&
                                (taskStateValue.IntValue == ((long) State.OnValidation) || taskStateValue.IntValue == ((long) State.Completed)))
                            {
                                // Keeps the earliest time: with children created at 10:00 and
                                // 09:00, date ends as 09:00.
                                if (date == null)
                                    date = task.Created;
                                else if (date.Value.Ticks > task.Created.Ticks)
                                    date = task.Created;
                            }
                        }
                        // A Task with no qualifying child is left unchanged and is not written.
                        if(date != null)
                        {
                            v.Attributes["DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"] = date;
                            await objectUpdater.UpdateAsync(v);
                        }
                    }
                }
            }
        }
    }
}
