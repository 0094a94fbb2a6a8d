/*
 * Loads people through PersonSelector and organisation units through OrganizationUnitSelector. The
 * shared UpdateScript then returns the people that need rewriting, and each of them is upserted.
 * Before each write, the stored password hash is read back through PersonFinder, because the old
 * updater overwrites the password column with whatever hash it is given.
 */
using Npgsql;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Server.Core.UpdateScripts.S20241202_PersonAllOrgUnitsRecalc;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20241202_PersonAllOrgUnitsRecalc : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20241202;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using var personUpdater = new PersonUpdaterOld(connection);
            using var orgUnitsSelector = new OrganizationUnitSelector(connection);
            using var personSelector = new PersonSelector(connection);
            using var personFinder = new PersonFinder(connection);
            var persons = await personSelector.SelectAsync();
            var orgUnits = await orgUnitsSelector.SelectAsync();
            var updatedPersons = Update.UpdateScript(persons, orgUnits);

            foreach (var updatedPerson in updatedPersons)
            {
                var personDataEx = await personFinder.SelectAsync(updatedPerson.Id);
                await personUpdater.UpdateAsync(updatedPerson, personDataEx.passwordHash);
            }
        }
    }
}
