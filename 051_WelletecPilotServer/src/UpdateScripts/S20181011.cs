/*
 * Repairs the organisation tree for version 20181011. The first pass removes repeated child ids
 * inside each unit. The second pass leaves every child under a single parent. Both passes work on
 * one in-memory list, so the second pass sees what the first removed. A unit is written whenever
 * it changes, and a parent that loses several children is written once per child.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20181011 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20181011;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var orgUnitSelector = new OrganizationUnitSelector(connection.AsConnectionPool()))
            using(var orgUnitUpdater = new OrganizationUnitUpdaterOld(connection))
            {
                var orgUnits = await orgUnitSelector.SelectAsync();
                foreach (var orgUnit in orgUnits)
                {
                    var children = orgUnit.Children;
                    // Distinct keeps the first occurrences in their original order, so [4, 2, 4]
                    // becomes [4, 2]. Only units that actually contained a repeat are written.
                    var distinctChildren = children.Distinct().ToList();
                    if (children.Count != distinctChildren.Count)
                    {
                        orgUnit.Children.Clear();
                        orgUnit.Children.AddRange(distinctChildren);
                        await orgUnitUpdater.UpdateAsync(orgUnit);
                    }
                }

                foreach(var orgUnit in orgUnits)
                {
                    // The first parent in selection order keeps the child, and every later parent
                    // drops it. For example, unit 6 listed under units 1 and 3 stays only under 1.
                    var parents = orgUnits.Where(x => x.Children.Contains(orgUnit.Id)).ToList();
                    if (parents.Count > 1)
                    {
                        foreach (var parent in parents.Skip(1))
                        {
                            parent.Children.Remove(orgUnit.Id);
                            await orgUnitUpdater.UpdateAsync(parent);
                        }
                    }
                }
            }
        }
    }
}
