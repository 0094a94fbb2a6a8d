/*
 * Puts an object's file snapshots into Created order when they are out of order and saves only the
 * objects that needed it. UpdateObject returns a reordered clone, or null when nothing needs to
 * change, and UpdateAsync calls update only for a non-null result.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public static class S20181024
    {
        public static async Task UpdateAsync(
            System.Func<DObject, Task> update,
            IObjectsAllSelectorLimit selectorLimit,
            IObjectsGuidsSelector guidsSelector)
        {
            foreach (var selectedObject in selectorLimit.EnumerateToUpdate(guidsSelector))
            {
                var changed = UpdateObject(selectedObject);
                if (changed != null)
                    await update(changed);
            }
        }

        public static DObject UpdateObject(DObject obj)
        {
            var snapshots = new List<DFilesSnapshot>();
            snapshots.AddRange(obj.PreviousFileSnapshots);
            snapshots.Add(obj.ActualFileSnapshot);
            // The actual snapshot is always in the list, so a count below 2 means there are no
            // previous snapshots to compare with it.
            if (snapshots.Count < 2) return null;

            var needsUpdate = false;
            // The list holds the previous snapshots followed by the actual one; a single adjacent
            // pair where the later entry has an earlier Created time is enough to trigger the
            // rewrite.
            for (var i = 1; i < snapshots.Count; i++)
            {
                if (snapshots[i].Created < snapshots[i - 1].Created)
                {
                    needsUpdate = true;
                    break;
                }
            }

            if (needsUpdate)
            {
                // Example: previous Created 3 and actual Created 1 give sorted [1, 3]; the clone's
                // actual snapshot receives the entry created at 3, and the entry created at 1
                // becomes its only previous snapshot.
                var sorted =
                    snapshots
                        .OrderBy(x => x.Created)
                        .ToArray();

                var newObj = obj.Clone();
                newObj.ActualFileSnapshot.Files.Clear();
                sorted[sorted.Length - 1].AssignTo(newObj.ActualFileSnapshot);

                newObj.PreviousFileSnapshots.Clear();
                for (var i = 0; i < sorted.Length - 1; i++)
                {
                    newObj.PreviousFileSnapshots.Add(sorted[i]);
                }

                return newObj;
            }
            else 
                return null;
        }
    }
}
