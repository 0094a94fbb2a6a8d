/*
 * Recomputes people's organization-unit data for schema version 20241202. It reads every person
 * and every organization unit and hands both lists to the shared core recalculation, then writes
 * back each person that routine returns, looking up the stored record first so the updater gets it
 * alongside the new one.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using System.Data.SQLite;
    using System.Threading.Tasks;
    using Welletec.Pilot.Server.Core.UpdateScripts;

    internal class S20241202_PersonAllOrgUnitsRecalc : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20241202;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var personUpdater = new PersonUpdaterOld(connection))
            using (var orgUnitsSelector = new OrganizationUnitSelector(connection.AsConnectionPool()))
            using (var personSelector = new PersonSelector(connection.AsConnectionPool()))
            using (var personFinder = new PersonFinder(connection.AsConnectionPool()))
            {
                var people = await personSelector.SelectAsync();
                var orgUnits = await orgUnitsSelector.SelectAsync();

                // Only the persons returned here are written, so an empty result means no database
                // writes.
                var updatedPersons = Core.UpdateScripts.S20241202_PersonAllOrgUnitsRecalc.UpdateScript(people, orgUnits);

                foreach (var updatedPerson in updatedPersons)
                {
                    var found = await personFinder.SelectAsync(updatedPerson.Id);
                    await personUpdater.UpdateAsync(updatedPerson, found.Item2);
                }
            }
        }
    }
}
