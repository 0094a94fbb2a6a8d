/*
 * Applies this version's core migration to all stored objects, then to the objects held in local
 * changesets. The core UpdateAsync runs synchronously by blocking on GetAwaiter().GetResult(), and
 * the updater's UpdateAsync is passed in as the write callback. In each changeset, UpdateObject is
 * called on every non-null Old and New object. The changeset is then rewritten whether or not
 * anything changed.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20180911 : UpdateDatabaseScript
    {
        public override long Version { get { return 20180911; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var updater = new ObjectUpdater(connection))
            using (var objectsSelector = new ObjectsAllSelectorLimit(connection))
            using (var objectsGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var changesetSelector = new LocalChangesetSelector(connection))
            using (var changesetUpdater = new LocalChangesetUpdater(connection))
            {
                Welletec.Pilot.Core.UpdateScripts.S20180911.UpdateAsync(updater.UpdateAsync, objectsSelector, objectsGuidsSelector).GetAwaiter().GetResult();

                var changesets = changesetSelector.Select().ToList();
                foreach (var changeset in changesets)
                {
                    foreach (var change in changeset.Changes)
                    {
                        if (change.Old != null)
                            Welletec.Pilot.Core.UpdateScripts.S20180911.UpdateObject(change.Old);
                        if (change.New != null)
                            Welletec.Pilot.Core.UpdateScripts.S20180911.UpdateObject(change.New);
                    }
                    changesetUpdater.Update(changeset);
                }
            }
        }
    }
}
