/*
 * Re-saves every person and organisation unit of the main database through the older-format
 * updaters to reach version 20171117. The selectors and the finder read through a connection-pool
 * wrapper of the connection, while the updaters write through the raw connection. Each person is
 * written back with the type that the finder looks up by the person's id. Organisation units are
 * then written back as they were read.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20171117 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20171117;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var personSelector = new PersonSelector(connectionPool))
            using (var personFinder = new PersonFinder(connectionPool))
            using (var personUpdater = new PersonUpdaterOld(connection))
            using (var organisationUnitSelector = new OrganizationUnitSelector(connectionPool))
            using (var organisationUnitUpdater = new OrganizationUnitUpdaterOld(connection))
            {
                foreach (var person in await personSelector.SelectAsync())
                {
                    // Only the type element of the finder's result is used, and the first element
                    // is discarded.
                    var (_, type) = await personFinder.SelectAsync(person.Id);
                    await personUpdater.UpdateAsync(person, type);
                }

                foreach (var organisationUnit in await organisationUnitSelector.SelectAsync())
                {
                    await organisationUnitUpdater.UpdateAsync(organisationUnit);
                }
            }
        }
    }
}
