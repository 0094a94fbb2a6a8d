using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    /// <summary>
    /// Migration step for version 20180416 that fills each person's BossOf and AllOrgUnits sets
    /// from the organisation tree. PreUpdate loads all units into an id-keyed dictionary, then runs
    /// UpdatePerson on every person and on the first current person before saving them. For each
    /// position, UpdatePerson adds the parent unit to BossOf when the position is a boss. It also
    /// unions in the unit ids on the path from root unit 0 to that position, found by
    /// FindPathToPosition through the depth-first FindPathRecursive.
    /// </summary>
    internal class S20180416 : UpdateDatabaseScript
    {
        public override long Version => 20180416;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var orgUnitSelector = new OrganisationUnitSelector(connection))
            using (var personSelector = new PersonSelector(connection))
            using (var currentPersonSelector = new CurrentPerson(connection))
            using (var personUpdater = new PersonUpdater(connection))
            {
                // ToDictionary throws if two units share an Id.
                var orgUnitDictionary = orgUnitSelector.Select().ToDictionary(x => x.Id, x => (INOrganisationUnit)x);

                var persons = personSelector.Select();
                foreach (var person in persons)
                {
                    UpdatePerson(person, orgUnitDictionary);
                    personUpdater.Update(person);
                }

                var cp = currentPersonSelector.Select().FirstOrDefault();
                if (cp != null)
                {
                    UpdatePerson(cp, orgUnitDictionary);
                    currentPersonSelector.Update(cp);
                }
            }
        }

        private static void UpdatePerson(DPerson person, Dictionary<int, INOrganisationUnit> orgUnits)
        {
            foreach (var positionId in person.Positions)
            {
                // Position ids with no matching unit are skipped and add nothing to either set.
                if (!orgUnits.TryGetValue(positionId, out var position))
                    continue;

                if (position.IsBoss)
                {
                    // The parent is the first unit whose Children contains the position. The
                    // Contains check keeps BossOf free of duplicates.
                    var parentUnit = orgUnits.Values.FirstOrDefault(x => x.Children.Contains(positionId));
                    if (parentUnit != null && !person.BossOf.Contains(parentUnit.Id))
                        person.BossOf.Add(parentUnit.Id);
                }

                // UnionWith ignores ids already present, and an unreachable position adds nothing.
                person.AllOrgUnits.UnionWith(FindPathToPosition(positionId, orgUnits));
            }
        }

        private static IEnumerable<int> FindPathToPosition(int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var result = new List<int>();

            // Unit id 0 is treated as the tree root; without it, every path is empty.
            if (orgUnits.TryGetValue(0, out var root))
            {
                // The path is built bottom-up. For root 0 with child 5, whose child is 12, and
                // position 12, the recursion leaves [12, 5], and the root then adds 0, giving [12,
                // 5, 0]. For position 0 itself the result is [0].
                if (FindPathRecursive(root, positionId, orgUnits, result))
                {
                    result.Add(root.Id);
                    return result;
                }
            }

            return Enumerable.Empty<int>();
        }

        /// <summary>
        /// Depth-first search that returns true at the first unit whose Id equals positionId. Each
        /// matching child id is appended on the way back up, so path runs from the target toward
        /// the start unit and excludes the start unit. Children missing from the dictionary are
        /// skipped.
        /// </summary>
        private static bool FindPathRecursive(INOrganisationUnit parent, int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, List<int> path)
        {
            if (parent.Id == positionId)
                return true;

            foreach (var childId in parent.Children)
            {
                if (orgUnits.TryGetValue(childId, out var child))
                {
                    if (FindPathRecursive(child, positionId, orgUnits, path))
                    {
                        path.Add(childId);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
