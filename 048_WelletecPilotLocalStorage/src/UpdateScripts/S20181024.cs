/*
 * Runs this version's core migration over stored objects, then over the Old and New objects of
 * each local changeset. Here the core UpdateObject returns an object that is swapped into the
 * change, and a null result is treated as nothing to replace. A changeset is rewritten only when
 * at least one of its objects was replaced, so untouched changesets cause no writes.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20181024 : UpdateDatabaseScript
    {
        public override long Version { get { return 20181024; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new ObjectUpdater(connection))
            using (var objectsSelector = new ObjectsAllSelectorLimit(connection))
            using (var objectsGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var changesetUpdater = new LocalChangesetUpdater(connection))
            using (var changesetSelector = new LocalChangesetSelector(connection))
            {
                Welletec.Pilot.Core.UpdateScripts.S20181024.UpdateAsync(updater.UpdateAsync, objectsSelector, objectsGuidsSelector).GetAwaiter().GetResult();

                var changesets = changesetSelector.Select();
                foreach (var changeset in changesets)
                {
                    // Set by any replacement in this changeset. For example, one change with New
                    // replaced and Old left alone still marks the changeset for rewrite.
                    bool changed = false;

                    foreach (var change in changeset.Changes)
                    {
                        DObject oldObject = null;
                        if (change.Old != null)
                        {
                            oldObject = Welletec.Pilot.Core.UpdateScripts.S20181024.UpdateObject(change.Old);
                            if (oldObject != null)
                                change.Old = oldObject;
                        }
                        var newObject = Welletec.Pilot.Core.UpdateScripts.S20181024.UpdateObject(change.New);
                        if (newObject != null)
                            change.New = newObject;

                        if (newObject != null || oldObject != null)
                            changed = true;
                    }
                    if (changed)
                        changesetUpdater.Update(changeset);
                }
            }
        }
    }
}
