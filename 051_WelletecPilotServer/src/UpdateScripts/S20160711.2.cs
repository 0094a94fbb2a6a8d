/*
 * Removes empty organization units and positions under the task root. The task root's children are
 * loaded as organization units. A unit with no children is deleted and unlinked from the root; in
 * each remaining unit, positions with no children are deleted and unlinked from that unit. A
 * changed unit is written after its positions are handled, and the root is written last, only if
 * it changed.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20160711 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20160711; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var objectDeletor = new ObjectDeletor(connection))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var tasksRoot = await objectSelector.SelectAsync(DObject.TaskRootId);
                if (tasksRoot == null)
                {
                    // No task root means nothing to clean.
                    return;
                }

                var organizationUnits = new List<DObject>();
                foreach (var child in tasksRoot.Children)
                {
                    var duObj = await objectSelector.SelectAsync(child.ObjectId);

                    // Ids whose object cannot be loaded are skipped, so their entries stay in the
                    // root's child list.
                    if (duObj != null)
                        organizationUnits.Add(duObj);
                }

                bool update = false;
                // Units were gathered into a list first, so removing ids from the root's Children
                // here does not alter the collection being enumerated.
                foreach (var organizationUnit in organizationUnits)
                {
                    if (!organizationUnit.Children.Any())
                    {
                        tasksRoot.Children.Remove(organizationUnit.Id);
                        update = true;
                        await objectDeletor.DeleteAsync(organizationUnit.Id);
                    }
                    else
                    {
                        bool orgUnitUpdate = false;
                        List<DObject> positions = new List<DObject>();
                        foreach (var position in organizationUnit.Children)
                        {
                            var posObj = await objectSelector.SelectAsync(position.ObjectId);
                            if (posObj != null)
                                positions.Add(posObj);
                        }

                        // Same pattern: positions are collected first, so removing ids from the
                        // unit's Children does not disturb this loop.
                        foreach (var position in positions)
                        {
                            // Only a unit or position that was already childless is removed; a
                            // unit left empty after losing its positions stays in place.
                            if (!position.Children.Any())
                            {
                                organizationUnit.Children.Remove(position.Id);
                                orgUnitUpdate = true;
                                await objectDeletor.DeleteAsync(position.Id);
                            }
                        }

                        positions = null;
                        // The unit is saved only when at least one position was removed.
                        if (orgUnitUpdate)
                            await updater.UpdateAsync(organizationUnit);
                    }
                }

                if (update)
                    await updater.UpdateAsync(tasksRoot);
            }
        }
    }
}
