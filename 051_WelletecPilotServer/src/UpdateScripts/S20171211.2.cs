/*
 * Rebuilds the links between people and organisation-unit positions. After the core
 * UpdatePositions pass, every person is marked active, and deleted people lose all their
 * positions. Each position that names a known unit registers the person on that unit. A person's
 * first position makes them the unit's Person when the unit has none (-1); every other case adds
 * them to VicePersons. Positions with a missing unit, or where the person is not active, are then
 * dropped. Finally all people and units are written back.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20171211 : DatabaseUpdateScript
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

                IReadOnlyList<DOrganisationUnit> unitsList = await orgUnitSelector.SelectAsync();
                var organisationUnits = unitsList.ToDictionary(x => x.Id);

                foreach (var person in people)
                {
                    // Cleared for every person, deleted ones included.
                    person.IsInactive = false;
                    if (person.IsDeleted)
                    {
                        person.Positions.Clear();
                        continue;
                    }

                    for (var posIndex = 0; posIndex < person.Positions.Count; posIndex++)
                    {
                        var positionId = person.Positions[posIndex];
                        if (!organisationUnits.TryGetValue(positionId, out var unit))
                            continue;

                        // Example: person 5 with positions [10, 11], where unit 10 has Person -1,
                        // becomes unit 10's Person and a vice person of unit 11. A later person
                        // whose first position is also 10 finds Person already set and is added as
                        // a vice person.
                        if (posIndex == 0 && unit.Person == -1)
                            unit.Person = person.Id;
                        else
                            unit.VicePersons.Add(person.Id);
                    }
                }

                // Runs only after every unit has been filled, because IsActive depends on each
                // unit's final Person and VicePersons.
                foreach (var person in people)
                    person.Positions.RemoveAll(p =>
                    {
                        if (!organisationUnits.TryGetValue(p, out var unit)) return true;

                        return !IsActive(person.Id, unit);
                    });

                foreach (var person in people)
                {
                    var data = await personFinder.SelectAsync(person.Id);
                    await personUpdater.UpdateAsync(person, data.Item2);
                }

                foreach (var orgUnit in organisationUnits.Values)
                {
                    await orgUnitUpdater.UpdateAsync(orgUnit);
                }
            }
        }

        /// <summary>
        /// True when the person is the unit's Person, or when the unit has no Person and the person
        /// is its first vice person.
        /// </summary>
        private static bool IsActive(int personId, DOrganisationUnit orgUnit)
        {
            if (orgUnit.Person == personId)
                return true;

            return orgUnit.Person == -1 && orgUnit.VicePersons.Any() && orgUnit.VicePersons.First() == personId;
        }
    }
}
