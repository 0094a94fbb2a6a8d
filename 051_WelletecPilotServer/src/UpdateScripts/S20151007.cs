using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20151007 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20151007; }
        }

        public override void UpdateMain(System.Data.SQLite.SQLiteConnection connection)
        {
            using (var selector = new ObjectSelector(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdater(connection))
            {
                // Walks the tree starting from the extension root; if there is no root, nothing is
                // changed.
                var root = selector.Select(DObject.ExtensionRootId);
                if (root == null)
                    return;
                // The root is always saved, whereas descendants are saved only when they hold an
                // entry with OrgUnitId 0.
                Update(root, updater);
                UpdateChildren(root, selector, updater);
            }
        }

        private static void UpdateChildren(DObject obj, ObjectSelector selector, ObjectUpdater updater)
        {
            foreach (var id in obj.OldChildren.Tree)
            {
                var dObject = selector.Select(id);
                if (dObject.Access.Any(x => x.OrgUnitId == 0))
                    Update(dObject, updater);
                // Recursion follows OldChildren.Tree to any depth, and a cycle there would never
                // end.
                UpdateChildren(dObject, selector, updater);
            }
        }

        private static void Update(DObject obj, ObjectUpdater updater)
        {
            obj.Access.RemoveAll(x => x.OrgUnitId == 0);
            updater.Update(obj);
        }
    }
}
