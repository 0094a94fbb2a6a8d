/*
 * Migrates to version 20210921 by stripping inheritable access entries whose InheritanceSource is
 * not the object's own id. It applies this to every stored object, then to the old and new
 * snapshots inside not-applied changesets, then inside local changesets. Objects are written back
 * only when something was removed. The not-applied changeset table is cleared and refilled in
 * full, and every local changeset is rewritten in place.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20210921 : UpdateDatabaseScript
    {
        public override long Version => 20210921;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var allGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var allSelectorLimit = new ObjectsAllSelectorLimit(connection))
            using (var notAppliedChangesSelector = new NotAppliedChangesetSelector(connection))
            using (var notAppliedChangesDeletor = new NotAppliedChangesetAllDeletor(connection))
            using (var notAppliedChangesUpdater = new NotAppliedChangesetUpdater(connection))
            using (var localChangesetSelector = new LocalChangesetSelector(connection))
            using (var localChangesetUpdater = new LocalChangesetUpdater(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                // EnumerateToUpdate walks objects with help from the all-GUIDs selector, and an
                // object is saved only when UpdateObject reports a removal.
                foreach (var obj in allSelectorLimit.EnumerateToUpdate(allGuidsSelector))
                {
                    if (UpdateObject(obj))
                        objectUpdater.Update(obj);
                }

                // ToList reads every not-applied changeset into memory before Delete clears the
                // table. Without it, the rows would be gone before they could be written back.
                var notappliedupdaters = notAppliedChangesSelector.Select().ToList();

                foreach (var changeset in notappliedupdaters)
                {
                    UpdateChangeset(changeset);
                }

                notAppliedChangesDeletor.Delete();

                // Every not-applied changeset is re-inserted, whether or not it changed.
                foreach (var changeset in notappliedupdaters)
                {
                    notAppliedChangesUpdater.Update(changeset);
                }
                
                // Local changesets are read fully before any update, so writes do not happen while
                // their rows are still being enumerated.
                var localChangesetUpdaters = localChangesetSelector.Select().ToList();

                foreach (var changeset in localChangesetUpdaters)
                {
                    UpdateChangeset(changeset);
                }

                foreach (var changeset in localChangesetUpdaters)
                {
                    localChangesetUpdater.Update(changeset);
                }
            }
        }

        /// <summary>
        /// Cleans each change's Old and New snapshots in place, skipping null ones. The result of
        /// UpdateObject is not needed because the caller writes every changeset back anyway.
        /// </summary>
        private void UpdateChangeset(DChangesetData changeset)
        {
            foreach (var change in changeset.Changes)
            {
                if (change.Old != null)
                    UpdateObject(change.Old);
                if (change.New != null)
                    UpdateObject(change.New);
            }
        }

        /// <summary>
        /// Iterates over a copy of obj.Access so entries can be removed inside the loop. For
        /// example, for an object with id A, an inheritable entry with source B is removed and an
        /// inheritable entry with source A is kept. The method returns true if at least one entry
        /// was removed.
        /// </summary>
        private bool UpdateObject(DObject obj)
        {
            var hasChanges = false;
            
            foreach (var access in obj.Access.ToList())
            {
                // Non-inheritable entries are always kept, whatever their source.
                if (!access.Access.IsInheritable)
                    continue;
                
                if (access.InheritanceSource != obj.Id)
                {
                    obj.Access.Remove(access);
                    hasChanges = true;
                }
            }

            return hasChanges;
        }
    }
}
