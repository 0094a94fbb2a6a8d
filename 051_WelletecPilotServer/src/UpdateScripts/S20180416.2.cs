/*
 * Fills two derived sets on each person from the organisation tree. BossOf receives the parent
 * unit of each position whose unit is marked IsBoss. AllOrgUnits receives every unit on the path
 * from root unit 0 down to each position. Units are indexed by id once, the path is found by a
 * depth-first walk, and each person is then written back with their separately stored data.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20180416 : DatabaseUpdateScript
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
                var orgUnits = await orgUnitSelector.SelectAsync();
                var orgUnitDict = orgUnits.ToDictionary(x => x.Id, x => (INOrganisationUnit) x);

                var people = await personSelector.SelectAsync();

                foreach (var person in people)
                {
                    // Positions whose id is not a known unit add nothing to either set.
                    foreach (var positionId in person.Positions)
                    {
                        if (orgUnitDict.TryGetValue(positionId, out var unit))
                        {
                            if (unit.IsBoss)
                            {
                                // The parent is found by scanning every unit for one that lists
                                // the position as a child, and the first match wins. With no
                                // parent, nothing is added.
                                var parentUnit = orgUnitDict.Values.FirstOrDefault(x => x.Children.Contains(positionId));
                                if (parentUnit != null)
                                {
                                    // The check keeps BossOf free of duplicates when two boss
                                    // positions share a parent.
                                    if (!person.BossOf.Contains(parentUnit.Id))
                                        person.BossOf.Add(parentUnit.Id);
                                }
                            }

                            // UnionWith merges paths, so units shared by several positions appear
                            // once.
                            person.AllOrgUnits.UnionWith(FindPathToPosition(positionId, orgUnitDict));
                        }
                    }

                    var data = await personFinder.SelectAsync(person.Id);
                    await personUpdater.UpdateAsync(person, data.Item2);
                }
            }
        }

        /// <summary>
        /// Returns the ids from the position up to the root, root included, or an empty sequence
        /// when unit 0 is missing or the position can't be reached. Example: for root 0 with child
        /// 3 and grandchild 8, the recursion adds 8 and then 3 as it unwinds, and the root is added
        /// last, giving [8, 3, 0]; a position of 0 gives [0].
        /// </summary>
        private static IEnumerable<int> FindPathToPosition(int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var path = new List<int>();
            if (orgUnits.TryGetValue(0, out var root))
            {
                if (FindPathRecursive(root, positionId, orgUnits, path))
                {
                    path.Add(root.Id);
                    return path;
                }
            }

            return Enumerable.Empty<int>();
        }

        /// <summary>
        /// Returns true when positionId lies in the subtree of parent, adding each child on the way
        /// down to it as the recursion returns. Child ids missing from the dictionary are skipped.
        /// </summary>
        private static bool FindPathRecursive(INOrganisationUnit parent, int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, List<int> path)
        {
            if (parent.Id == positionId)
            {
                return true;
            }

            foreach (var child in parent.Children)
            {
                if (orgUnits.TryGetValue(child, out var childUnit))
                {
                    if (FindPathRecursive(childUnit, positionId, orgUnits, path))
                    {
                        path.Add(child);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
