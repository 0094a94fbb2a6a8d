using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public static class INObjectExtensions
    {
        /// <summary>
        /// Every file snapshot of the object, oldest first: the previous ones, then the actual one.
        /// </summary>
        public static IEnumerable<INFilesSnapshot> AllSnapshots(this INObject obj)
        {
            foreach (var snapshot in obj.PreviousFileSnapshots)
                yield return snapshot;
            if (obj.ActualFileSnapshot != null)
                yield return obj.ActualFileSnapshot;
        }

        /// <summary>
        /// True when the object is the top of its own secret subtree.
        /// </summary>
        public static bool IsTopSecret(this INObject obj)
        {
            return obj.SecretInfo.IsTopSecret(obj.Id);
        }

        public static bool IsEmpty(this INFilesSnapshot snapshot)
        {
            return snapshot.Files.Count == 0;
        }
    }
}
