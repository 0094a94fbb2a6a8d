/*
 * Sets LastChange to 1 on every person and every org unit, and makes the org unit parent ids and
 * children lists agree before saving. Units with parent -1 take a parent from any children list
 * that names them. Each unit's children list then keeps only the ids whose parent id is that unit.
 */
using J2N.Collections.Generic;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20250511_OrgUnit_Person_LastChange
    {
        public static async Task UpdateAsync(IPersonSelector personSelector, IPersonUpdater personUpdater,
            IOrgUnitsSelector orgUnitsSelector, IOrgUnitUpdater orgUnitUpdater)
        {
            var people = await personSelector.SelectAsync();

            foreach (var person in people)
            {
                person.LastChange = 1;
                await personUpdater.UpdateAsync(person);
            }

            var orgUnits = await orgUnitsSelector.SelectAsync();

            var childToParentViaChildren = new J2N.Collections.Generic.Dictionary<int, int>();
            foreach (var orgUnit in orgUnits)
            {
                foreach (var childId in orgUnit.Children)
                {
                    childToParentViaChildren[childId] = orgUnit.Id;
                }
            }

            foreach (var orgUnit in orgUnits)
            {
                // Only missing parents are filled, so an existing ParentId takes precedence over
                // the children lists.
                if (orgUnit.ParentId == -1
                    && childToParentViaChildren.TryGetValue(orgUnit.Id, out var parentId))
                {
                    orgUnit.ParentId = parentId;
                }
            }

            var childToParentViaParentId = new J2N.Collections.Generic.Dictionary<int, int>();
            foreach (var orgUnit in orgUnits)
            {
                childToParentViaParentId[orgUnit.Id] = orgUnit.ParentId;
            }

            foreach (var orgUnit in orgUnits)
            {
                // Example: unit 5 lists 7 and 8, unit 7 has ParentId 5, and unit 8 has ParentId 3,
                // so 8 is dropped. An id that belongs to no org unit is dropped as well.
                orgUnit.Children.RemoveAll(x => !(childToParentViaParentId.TryGetValue(x, out var n) && n == orgUnit.Id));
            }

            foreach (var orgUnit in orgUnits)
            {
                orgUnit.LastChange = 1;
                await orgUnitUpdater.UpdateAsync(orgUnit);
            }
        }
    }
}
