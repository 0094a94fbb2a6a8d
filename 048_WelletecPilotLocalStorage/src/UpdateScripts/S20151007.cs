/*
 * Strips access entries with OrgUnitId 0 from objects, first in every snapshot held in local
 * changesets and then in the extension root object and its whole subtree. A changeset is rewritten
 * when any of its snapshots lost such an entry. The tree pass starts at DObject.ExtensionRootId,
 * stops if that object is absent, and recurses through OldChildren.Tree, reading each child from
 * the object table.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20151007 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20151007; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            DeleteExtRootAccessRights(connection);
        }

        private static void DeleteExtRootAccessRights(SQLiteConnection connection)
        {            
            using (var selectChangesets = new LocalChangesetSelector(connection))
            using (var changesetUpdater = new LocalChangesetUpdater(connection))
            {
                var changesets = selectChangesets.Select().ToList();
                foreach (var cs in changesets)
                {
                    foreach (var chd in cs.Changes)
                    {
                        var newChanged = IsUpdated(chd.New);
                        var oldChanged = IsUpdated(chd.Old);
                        // A changeset is written once for each of its changes that has a modified
                        // snapshot.
                        if (newChanged || oldChanged)
                            changesetUpdater.Update(cs);
                    }
                }
            }
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                var root = objectSelector.Select(DObject.ExtensionRootId);
                if (root == null)
                    return;

                Update(root, objectUpdater);
                UpdateChildren(root, objectSelector, objectUpdater);
            }
        }

        /// <summary>
        /// The walk is depth-first. Each child is cleaned when it has an OrgUnitId-0 entry and is
        /// then descended into whether or not it was changed, so the recursion depth equals the
        /// depth of the tree.
        /// </summary>
        private static void UpdateChildren(DObject obj, ObjectSelector selector, ObjectUpdater updater)
        {
            foreach (var c in obj.OldChildren.Tree)
            {
                var child = selector.Select(c);                
                if (child.Access.Any(x => x.OrgUnitId == 0))
                {
                    Update(child, updater);
                }
                UpdateChildren(child, selector, updater);
            }
        }

        private static void Update(DObject obj, ObjectUpdater updater)
        {
            if (obj.Access.All(x => x.OrgUnitId != 0))
                return;
            obj.Access.RemoveAll(x => x.OrgUnitId == 0);
            updater.Update(obj);
        }

        /// <summary>
        /// Performs the same removal as Update but only on the in-memory snapshot, leaving the
        /// caller to persist the owning changeset. A null snapshot counts as unchanged.
        /// </summary>
        private static bool IsUpdated(DObject obj)
        {
            if (obj == null)
                return false;

            if (obj.Access.All(x => x.OrgUnitId != 0))
                return false;

            obj.Access.RemoveAll(x => x.OrgUnitId == 0);
            return true;
        }
    }
}
