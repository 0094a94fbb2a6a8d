/*
 * Fills each person's BossOf and AllOrgUnits from the organisation tree for version 20180416.
 * Units are loaded into a dictionary keyed by id. For each position a person holds, a boss
 * position adds its parent unit to BossOf. The chain of unit ids from the root (id 0) down to the
 * position is added to AllOrgUnits. Only people are saved, through the older-format updater, and
 * units are not written.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20180416 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20180416;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var orgUnitSelector = new OrganizationUnitSelector(connectionPool))
            using (var personSelector = new PersonSelector(connectionPool))
            using (var personFinder = new PersonFinder(connectionPool))
            using (var personUpdater = new PersonUpdaterOld(connection))
            {
                var orgUnits = (await orgUnitSelector.SelectAsync()).ToDictionary(x => x.Id, x => (INOrganisationUnit)x);
                var people = await personSelector.SelectAsync();
                foreach (var person in people)
                {
                    foreach (var positionId in person.Positions)
                    {
                        if (!orgUnits.TryGetValue(positionId, out var position))
                            continue;
                        if (position.IsBoss)
                        {
                            // The parent is the first unit whose Children list contains the
                            // position. The Contains check keeps BossOf from getting the same
                            // department twice.
                            var department = orgUnits.Values.FirstOrDefault(x => x.Children.Contains(positionId));
                            if (department != null && !person.BossOf.Contains(department.Id))
                                person.BossOf.Add(department.Id);
                        }

                        // UnionWith merges the path ids, so ancestors shared by several positions
                        // are not repeated.
                        person.AllOrgUnits.UnionWith(FindPathToPosition(positionId, orgUnits));
                    }
                    var (_, type) = await personFinder.SelectAsync(person.Id);
                    await personUpdater.UpdateAsync(person, type);
                }
            }
        }

        /// <summary>
        /// Returns the ids from the position up to the root, or nothing if there is no unit with id
        /// 0 or the position cannot be reached from it. For example, a tree 0 → 3 → 9 searched for
        /// 9 gives [9, 3, 0], and a search for 0 gives [0].
        /// </summary>
        private static IEnumerable<int> FindPathToPosition(int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var path = new List<int>();
            if (orgUnits.TryGetValue(0, out var root) && FindPathRecursive(root, positionId, orgUnits, path))
            {
                path.Add(root.Id);
                return path;
            }

            return Enumerable.Empty<int>();
        }

        /// <summary>
        /// Depth-first search. Each level appends the child it descended into only after the search
        /// below it succeeds, so the path is built from the target upward.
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
