/*
 * Removes access entries with OrgUnitId 0 from the extension root and from every object below it
 * in the old tree. The root is always rewritten. Descendants are rewritten only when they hold
 * such an entry, and the walk recurses depth-first.
 */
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

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            using (var selector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var root = await selector.SelectAsync(DObject.ExtensionRootId);
                // Without an extension root the script changes nothing.
                if (root == null)
                    return;
                await Update(root, updater);
                await UpdateChildren(root, selector, updater);
            }
        }

        private static async System.Threading.Tasks.Task UpdateChildren(DObject obj, ObjectSelectorOld selector, ObjectUpdaterOld updater)
        {
            foreach (var id in obj.OldChildren.Tree)
            {
                var dObject = await selector.SelectAsync(id);
                if (dObject.Access.Any(x => x.OrgUnitId == 0))
                    await Update(dObject, updater);
                // Recurses after the child's own update, so each subtree is finished before its
                // next sibling is processed.
                await UpdateChildren(dObject, selector, updater);
            }
        }

        private static async System.Threading.Tasks.Task Update(DObject obj, ObjectUpdaterOld updater)
        {
            // Removes every matching entry, not just the first.
            obj.Access.RemoveAll(x => x.OrgUnitId == 0);
            await updater.UpdateAsync(obj);
        }
    }
}
