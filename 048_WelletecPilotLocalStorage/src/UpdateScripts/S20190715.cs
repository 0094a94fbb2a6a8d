/*
 * Sets LastChange to -1 on every Task, Task_Stage and Task_Workflow object, and on every object
 * they reference through an Argument relation, then writes each one back. The type ids come from
 * the metadata by name. If the metadata is missing or none of the three names exists, nothing
 * changes. The Where filter is lazy, so objects are updated while the enumeration is still
 * running.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20190715 : UpdateDatabaseScript
    {
        public const string TASK = "Task";
        public const string TASK_STAGE = "Task_Stage";
        public const string TASK_WORKFLOW = "Task_Workflow";

        public override long Version { get { return 20190715; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectsSelector = new ObjectsAllSelectorLimit(connection))
            using (var metadataSelector = new MetadataSelector(connection))
            using (var objectsGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                var metadata = metadataSelector.Select();
                var types = metadata?.Types.Where(x => x.Name == TASK || x.Name == TASK_STAGE || x.Name == TASK_WORKFLOW)
                    .Select(x => x.Id).ToList();
                if (types == null || !types.Any()) return;

                // The HashSet gives a constant-time type test per object. If only two of the three
                // names exist, the set simply holds two ids.
                var typeSet = new System.Collections.Generic.HashSet<int>(types);
                var objects = objectsSelector.EnumerateToUpdate(objectsGuidsSelector, CancellationToken.None)
                    .Where(x => typeSet.Contains(x.TypeId));

                foreach (var o in objects)
                {
                    o.LastChange = -1;
                    // An argument shared by several tasks is loaded and written once for each task
                    // that references it. Targets with no stored object are skipped.
                    foreach (var rel in o.Relations.Where(x => x.Type == RelationType.Argument))
                    {
                        var arg = objectSelector.Select(rel.TargetId);
                        if (arg == null) continue;
                        arg.LastChange = -1;
                        objectUpdater.Update(arg);
                    }

                    objectUpdater.Update(o);
                }
            }
        }
    }
}
