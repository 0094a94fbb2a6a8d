/*
 * Migration step for version 20171211 that reworks person positions and rewrites organisation
 * units. All persons go together through the core S20171211 UpdatePositions and are saved one by
 * one. The current person records are processed the same way through CurrentPerson. Organisation
 * units are then read and saved back without change in this code.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20171211 : UpdateDatabaseScript
    {
        public override long Version => 20171211;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var personSelector = new PersonSelector(connection))
            using (var orgUnitSelector = new OrganisationUnitSelector(connection))
            using (var personUpdater = new PersonUpdater(connection))
            using (var currentPersonLoader = new CurrentPerson(connection))
            using (var orgUnitUpdater = new OrganisationUnitUpdater(connection))
            {
                var persons = personSelector.Select();
                // UpdatePositions changes the same instances that the loop below saves.
                Welletec.Pilot.Core.UpdateScripts.S20171211.UpdatePositions(persons);
                
                foreach (var person in persons)
                {
                    personUpdater.Update(person);
                }

                // ToList gives UpdatePositions a concrete list whose items are the ones saved
                // below.
                var currentPerson = currentPersonLoader.Select().ToList();
                Welletec.Pilot.Core.UpdateScripts.S20171211.UpdatePositions(currentPerson);
                foreach (var person in currentPerson)
                {
                    currentPersonLoader.Update(person);
                }

                // Units are only reread and rewritten here, so each one passes through the
                // updater's current write path.
                var orgUnits = orgUnitSelector.Select();

                foreach (var orgUnit in orgUnits)
                {
                    orgUnitUpdater.Update(orgUnit);
                }
            }
        }
    }
}
