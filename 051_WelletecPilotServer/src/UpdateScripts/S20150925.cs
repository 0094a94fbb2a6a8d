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

        public override void UpdateMain(System.Data.SQLite.SQLiteConnection connection)
        {
            SetDateOfCompletionToTasks(connection);
        }

        private static void SetDateOfCompletionToTasks(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            List<MType> types;
            using (var selector = new MetadataSelector(pool))
            {
                DMetadata metadata = selector.Select();
                if (metadata == null)
                    throw new Exception("Failed to read metadata.");
                types = metadata.Types;
            }
            // A database with no Task type needs nothing from this step.
            var TaskType = types.FirstOrDefault(t => t.Name == @"Task");
            if (TaskType == null)
                return;
            using(var objectsAllSelectorLimit = new ObjectsAllSelectorLimit(pool))
            using(var objectsAllGuidsSelector = new ObjectsAllGuidsSelector(pool))
            using(var objectSelector = new ObjectSelector(pool))
            using(var objectUpdater = new ObjectUpdater(connection))
            {
                foreach (var v in objectsAllSelectorLimit.EnumerateToUpdate(objectsAllGuidsSelector, CancellationToken.None, 10000))
                {
                    DValue isVersion;
                    // Only tasks with the version flag equal to 0 are considered; tasks without
                    // the attribute are skipped.
                    if(v.TypeId == TaskType.Id && v.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out isVersion) && isVersion.IntValue == ((Convert.ToInt32(false))))
                    {
                        DValue taskState;
                        // A task that has a state is handled only if that state is Unloaded; a
                        // task with no state attribute is still handled.
                        if(v.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out taskState) && taskState.IntValue != ((long)TaskState.Unloaded))
                            continue;
                        DateTime? date = null;
                        // The completion date is the earliest Created time among child tasks that
                        // are Completed or Unloaded.
                        foreach(var id in v.OldChildren.Tasks)
                        {
                            var task = objectSelector.Select(id);
                            DValue taskStateValue;
                            if (task != null && task.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out taskStateValue) &&
                                (taskStateValue.IntValue == ((long) TaskState.Completed) || taskStateValue.IntValue == ((long) TaskState.Unloaded)))
                            {
                                if (date == null)
                                    date = task.Created;
                                else if (date.Value.Ticks > task.Created.Ticks)
                                    date = task.Created;
                            }
                        }
                        // No qualifying child means the attribute is left unset and the object is
                        // not written.
                        if(date != null)
                        {
                            v.Attributes["DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"] = date;
                            objectUpdater.Update(v);
                        }
                    }
                }
            }
        }
    }
}
