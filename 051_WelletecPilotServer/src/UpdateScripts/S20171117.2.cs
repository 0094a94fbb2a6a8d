/*
 * Stores every person and every organisation unit again through the older updaters, with no
 * changes made in this code. People are read as a list, and each person's record is then looked up
 * by id so its second item can be passed back to the updater. All people are written before any
 * unit.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20171117 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20171117; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();

            using (var personSelector = new PersonSelector(connectionPool))
            using (var personFinder = new PersonFinder(connectionPool))
            using (var personUpdater = new PersonUpdaterOld(connection))
            using (var organisationUnitSelector = new OrganizationUnitSelector(connectionPool))
            using (var organisationUnitUpdater = new OrganizationUnitUpdaterOld(connection))
            {
                var people = await personSelector.SelectAsync();
                foreach (var person in people)
                {
                    // One lookup per person, so the number of queries grows with the number of
                    // people.
                    var data = await personFinder.SelectAsync(person.Id);
                    // The stored password hash is read separately and passed back, so rewriting a person
                    // keeps it.
                    await personUpdater.UpdateAsync(person, data.Item2);
                }

                var organizationUnits = await organisationUnitSelector.SelectAsync();
                foreach (var unit in organizationUnits)
                {
                    // Units are rewritten one at a time, in the order the selector returned them.
                    await organisationUnitUpdater.UpdateAsync(unit);
                }
            }
        }
    }
}
