/*
 * Moves each file body's Md5Old value into the Md5 field through ToMd5Struct and then clears
 * Md5Old, across an object's current snapshot and all its previous snapshots. UpdateAsync saves an
 * object only when UpdateObject reports that a file changed.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public static class S20180911
    {
        public static async Task UpdateAsync(
            System.Func<DObject, Task> update,
            IObjectsAllSelectorLimit selectorLimit,
            IObjectsGuidsSelector guidsSelector)
        {
            foreach (var selectedObject in selectorLimit.EnumerateToUpdate(guidsSelector))
            {
                if (UpdateObject(selectedObject))
                    await update(selectedObject);
            }
        }

        public static bool UpdateObject(DObject obj)
        {
            var anyChanged = ProcessFilesList(obj.ActualFileSnapshot.Files);
            // ProcessFilesList runs before anyChanged is set, so every snapshot is converted even
            // after an earlier one has reported a change.
            foreach (var snapshot in obj.PreviousFileSnapshots)
                if (ProcessFilesList(snapshot.Files)) anyChanged = true;
            return anyChanged;
        }

        private static bool ProcessFilesList(List<DFile> files)
        {
            var changed = false;
            foreach (var file in files.ToList())
            {
                // A body whose Md5Old is already null is skipped, so a second run finds nothing to
                // change and returns false.
                if (file.Body.Md5Old == null) continue;
                var md5Old = file.Body.Md5Old;
                file.Body.Md5 = md5Old.ToMd5Struct();
                file.Body.Md5Old = null;
                changed = true;
            }
            return changed;
        }
    }
}
