/*
 * Collects the direct children of an organisation unit that are flagged as bosses.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Notifications
{
    public static class TaskHelper
    {
        public static IEnumerable<INOrganisationUnit> GetBosses(INOrganisationUnit parent, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var bs = new List<INOrganisationUnit>();
            foreach (var d in parent.Children)
            {
                // Child ids missing from the dictionary are skipped, and the list is empty when no
                // child matches.
                if (orgUnits.TryGetValue(d, out var chld))
                {
                    if (chld.IsBoss) bs.Add(chld);
                }
            }
            return bs;
        }
    }
}
