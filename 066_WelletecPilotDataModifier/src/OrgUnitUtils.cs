/*
 * Answers org-tree questions: whether a unit lies under another by walking parent links, and which
 * people a unit lists.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class OrgUnitUtils
    {
        public static bool BelongsTo(int position, int organisationUnit, IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits)
        {
            // Caps the walk at 100 steps, so a cycle in parent links ends with false; a parent of
            // -1 marks the root.
            const int maxDepth = 100;

            var p = position;

            for (var i = 0; i < maxDepth; i++)
            {
                if (p == organisationUnit) return true;
                if (!organisationUnits.TryGetValue(p, out var unit)) return false;
                if (unit.ParentId == -1) return false;
                p = unit.ParentId;
            }

            return false;
        }

        /// <summary>
        /// Yields the main person unless it is -1, then vice persons, then group persons, keeping
        /// any duplicates.
        /// </summary>
        public static IEnumerable<int> People(this INOrganisationUnit orgUnit)
        {
            if (orgUnit.Person != -1)
                yield return orgUnit.Person;
            foreach (var person in orgUnit.VicePersons)
                yield return person;
            foreach (var person in orgUnit.GroupPersons)
                yield return person;
        }
    }
}
