/*
 * Derives each org unit's parent id from the children lists and saves every unit. A unit that no
 * list names as a child gets -1, and when several units list the same child, the last one read
 * becomes its parent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20241208_OrgUnitParentId
    {
        public static async Task FillParentIdsAsync(IOrgUnitsSelector selector, IOrgUnitUpdater updater)
        {
            var orgUnits = await selector.SelectAsync();
            var childToParent = new Dictionary<int, int>();
            foreach (var orgUnit in orgUnits)
                foreach(var child in orgUnit.Children)
                    childToParent[child] = orgUnit.Id;
            
            foreach (var orgUnit in orgUnits)
            {
                orgUnit.ParentId = childToParent.TryGetValue(orgUnit.Id, out var parentId) ? parentId : -1;
                await updater.UpdateAsync(orgUnit);
            }
        }
    }
}
