/*
 * Deletes every locally stored changeset, one by one, by its identity.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal static class LocalStorageExtensions
    {
        public static void ClearLocalChangesets(this ILocalStorage localStorage)
        {
            // Materialising the list first means removals do not change the sequence being
            // enumerated.
            var changesets = localStorage.LoadLocalChangesets().ToList();
            foreach (var changeset in changesets)
            {
                localStorage.RemoveLocalChangeset(changeset.Identity);
            }
        }
    }
}
