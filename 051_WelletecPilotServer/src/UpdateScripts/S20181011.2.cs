/*
 * Cleans organization-unit child lists in the main database. It first removes repeated child ids
 * within each unit. It then makes each unit appear under at most one parent: the first listing
 * parent in selection order keeps the link, and every other listing parent loses it. All changes
 * are made to the one in-memory list, so the second pass sees the results of the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
	internal class S20181011 : DatabaseUpdateScript
	{
		public override int PragmaToVersion => 20181011;

		public override async Task UpdateMainAsync(SQLiteConnection connection)
		{
			using (var orgUnitSelector = new OrganizationUnitSelector(connection.AsConnectionPool()))
			using (var orgUnitUpdater = new OrganizationUnitUpdaterOld(connection))
			{
				var orgUnits = await orgUnitSelector.SelectAsync();
				foreach (var orgUnit in orgUnits)
				{
					var childrenDuplicated = orgUnit.Children;
					// ToList materializes the distinct ids into a new list before Clear runs, so
					// clearing orgUnit.Children, which is the same list as childrenDuplicated,
					// does not empty the source.
					var childrenAll = childrenDuplicated.Distinct().ToList();
					if (childrenDuplicated.Count != childrenAll.Count)
					{
						orgUnit.Children.Clear();
						orgUnit.Children.AddRange(childrenAll);
						await orgUnitUpdater.UpdateAsync(orgUnit);
					}
				}
				foreach (var orgUnit in orgUnits)
				{
					// Scans every unit for each unit, so the cost grows with the square of the
					// unit count.
					var parents = orgUnits.Where(x => x.Children.Contains(orgUnit.Id)).ToList();
					if (parents.Count <= 1)
						continue;

					// Example: if A, B and D all list C, A keeps C, while B and D each have C
					// removed and are saved.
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
