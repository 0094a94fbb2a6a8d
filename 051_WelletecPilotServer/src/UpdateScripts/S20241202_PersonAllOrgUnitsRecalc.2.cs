/*
 * Loads every person and every organization unit through selectors on the given SQLite connection,
 * passes both lists to the Core version of this script, and writes back each person it returns.
 * Before each write, the stored password is re-read by person id, because the updater takes the
 * person together with a password.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    extern alias Core;
    using Core.Welletec.Pilot.Server.Core.UpdateScripts;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    internal class S20241202_PersonAllOrgUnitsRecalc : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get => 20241202;
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var personUpdater = new PersonUpdaterOld(connection);
            // The selectors and finder wrap the same connection with AsConnectionPool, while the
            // updater takes the connection directly.
            using var orgUnitsSelector = new OrganizationUnitSelector(connection.AsConnectionPool());
            using var personSelector = new PersonSelector(connection.AsConnectionPool());
            using var personFinder = new PersonFinder(connection.AsConnectionPool());
            var people = await personSelector.SelectAsync();
            var orgusUnits = await orgUnitsSelector.SelectAsync();
            var updatedPeople = Core::Welletec.Pilot.Server.Core.UpdateScripts.S20241202_PersonAllOrgUnitsRecalc.UpdateScript(people, orgusUnits);
            foreach (var updatedPerson in updatedPeople)
            {
                // Only the password from the tuple is used; the recalculated person from Core is
                // what gets written.
                var (person, password) = await personFinder.SelectAsync(updatedPerson.Id);
                await personUpdater.UpdateAsync(updatedPerson, password);
            }
        }
    }
}
