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
            // Both the current snapshot and each earlier one are converted; the result is true if
            // any file in any of them changed.
            var flag = ProcessFilesList(obj.ActualFileSnapshot.Files);
            foreach (var snapshot in obj.PreviousFileSnapshots)
                if (ProcessFilesList(snapshot.Files)) flag = true;
            return flag;
        }

        private static bool ProcessFilesList(List<DFile> files)
        {
            var flag = false;
            // Files without an old checksum are skipped, so already converted files are not
            // touched and a rerun changes nothing.
            foreach (var file in files.ToList())
            {
                if (file.Body.Md5Old == null) continue;
                var md5Old = file.Body.Md5Old;
                file.Body.Md5 = md5Old.ToMd5Struct();
                // Clearing the old value is what marks the file as converted for a later run.
                file.Body.Md5Old = null;
                flag = true;
            }
            return flag;
        }
    }
}
