/*
 * Walks every object, loads its parent and marks access entries as inherited. An entry is marked
 * when it is inheritable, the parent has an entry with the same key, and object and parent share
 * the same IsSecret flag. Objects that cannot be loaded, or whose parent cannot be loaded, are
 * left unchanged.
 */
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Mark inheritable access entries as inherited
    /// </summary>
    static class From13To14
    {
        public const string UPDATE = @"
PRAGMA user_version = 20140801;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var allGidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                // The id list is materialised before the loop, so the per-object reads and writes
                // below don't interleave with enumerating it.
                var gids = allGidsSelector.Select().ToList();
                foreach (var gid in gids)
                {
                    var obj = objectSelector.Select(gid);
                    if (obj == null)
                        continue;
                    var parent = objectSelector.Select(obj.ParentId);
                    if (parent == null)
                        continue;

                    // clone collection to be able to edit accesss
                    foreach (var access in obj.Access.ToList())
                    {
                        if (access.Value.IsInheritable && parent.Access.ContainsKey(access.Key) && obj.IsSecret == parent.IsSecret)
                        {
                            // The entry is replaced by a modified clone rather than changed in
                            // place.
                            var acc = access.Value.Clone();
                            // !!! ВАЖНО
                            acc.IsInherited = true;
                            obj.Access[access.Key] = acc;
                            // The object is written once per matching entry. An object with three
                            // matching entries is saved three times, and each save carries the
                            // entries changed so far.
                            updater.Update(obj);
                        }
                    }
                }
            }
        }
    }
}
