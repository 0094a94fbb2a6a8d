/*
 * Rebuilds the links between people and organisation units for version 20171211. A shared core
 * routine first rewrites the people's positions. Each position of a non-deleted person then makes
 * that person the holder or a vice of the unit, and deleted people lose all their positions. After
 * all assignments are made, positions are trimmed to the units where the person is active. Every
 * person and every unit is then written back with the older-format updaters.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20171211 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20171211;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var peopleSelector = new PersonSelector(connectionPool))
            using (var personFinder = new PersonFinder(connectionPool))
            using (var orgUnitSelector = new OrganizationUnitSelector(connectionPool))
            using (var personUpdater = new PersonUpdaterOld(connection))
            using (var orgUnitUpdater = new OrganizationUnitUpdaterOld(connection))
            {
                var people = await peopleSelector.SelectAsync();
                Welletec.Pilot.Core.UpdateScripts.S20171211.UpdatePositions(people);

                // Units are keyed by id so that position ids can be looked up. A duplicate unit id
                // would make ToDictionary throw.
                var organisationUnits = (await orgUnitSelector.SelectAsync()).ToDictionary(x => x.Id);
                foreach (var person in people)
                {
                    // Every person is reset to active, including deleted ones.
                    person.IsInactive = false;
                    if (person.IsDeleted)
                    {
                        person.Positions.Clear();
                        continue;
                    }

                    for (int i = 0; i < person.Positions.Count; i++)
                    {
                        var position = person.Positions[i];
                        if (organisationUnits.TryGetValue(position, out var organisationUnit))
                        {
                            // Only a person's first position can claim a unit with no holder
                            // (Person == -1). A later position, or a unit that already has a
                            // holder, adds the person as a vice instead. For example, positions
                            // [5, 7] with both units unassigned make the person holder of 5 and a
                            // vice of 7.
                            if (i == 0 && organisationUnit.Person == -1)
                                organisationUnit.Person = person.Id;
                            else
                                organisationUnit.VicePersons.Add(person.Id);
                        }
                    }
                }
                foreach (var person in people)
                {
                    // This pass runs only after the loop above has finished for all people,
                    // because IsActive reads the final holder and vice lists. Positions that point
                    // to a missing unit are also dropped.
                    person.Positions.RemoveAll(p => !organisationUnits.TryGetValue(p, out var orgUnit) || !IsActive(person.Id, orgUnit));
                }

                foreach (var person in people)
                {
                    var (_, type) = await personFinder.SelectAsync(person.Id);
                    await personUpdater.UpdateAsync(person, type);
                }
                // All units are re-saved, including those that no position touched.
                foreach (var orgUnit in organisationUnits.Values)
                {
                    await orgUnitUpdater.UpdateAsync(orgUnit);
                }
            }
        }


        /// <summary>
        /// A person is active in a unit if they hold it, or if the unit has no holder and the
        /// person is first in its vice list.
        /// </summary>
        private static bool IsActive(int personId, DOrganisationUnit orgUnit)
        {
            if (orgUnit.Person == personId)
                return true;

            return orgUnit.Person == -1 && orgUnit.VicePersons.Any() && orgUnit.VicePersons.First() == personId;
        }

    }
}
