/*
 * Migration step for version 20170407 that updates objects relative to their parents, first in the
 * object table and then inside local changesets. The table pass is delegated to the core S20170407
 * script through async select and update callbacks and blocked on synchronously. In each local
 * changeset, every change's Old and New snapshot is paired with its parent, loaded by ParentId,
 * and updated by the core UpdateObject. The whole changeset is then saved once.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    public class S20170407 : UpdateDatabaseScript
    {
        public override long Version => 20170407;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            using (var selector = new ObjectsAllSelectorLimit(connection))
            using (var localChangesetSelector = new LocalChangesetSelector(connection))
            using (var localChangesetUpdater = new LocalChangesetUpdater(connection))
            {
                // Runs first, so parents read in the changeset loop below already carry this
                // pass's changes.
                Welletec.Pilot.Core.UpdateScripts.S20170407.UpdateChildrenAsync(
                    guid => objectSelector.SelectAsync(guid),
                    obj => objectUpdater.UpdateAsync(obj),
                    selector).GetAwaiter().GetResult();

                // All local changesets are read before any is rewritten.
                var localChangesets = localChangesetSelector.Select().ToList();
                foreach (var changesetData in localChangesets)
                {
                    foreach (var change in changesetData.Changes)
                    {
                        if (change.Old != null)
                        {
                            var oldParent = objectSelector.Select(change.Old.ParentId);
                            Welletec.Pilot.Core.UpdateScripts.S20170407.UpdateObject(oldParent, change.Old);
                        }

                        // The parent comes from the stored object table, not from the changeset,
                        // so the snapshot is aligned with the current stored parent.
                        var newParent = objectSelector.Select(change.New.ParentId);
                        Welletec.Pilot.Core.UpdateScripts.S20170407.UpdateObject(newParent, change.New);
                    }

                    localChangesetUpdater.Update(changesetData);
                }
            }
        }
    }
}
