/*
 * Marks access entries on stored objects as inherited. All object ids are read first, then each
 * object is loaded together with its parent. Each inheritable entry whose key the parent also
 * holds is replaced by a clone with IsInherited set, but only when object and parent have the same
 * IsSecret value, and the object is saved. Objects or parents that cannot be loaded are skipped.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From11To12
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20140801;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var selector = new ObjectsAllGuidsSelector(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                // ToList drains the id query before any object is written through the same
                // connection.
                var guidsList = selector.Select().ToList();

                foreach (Guid objectId in guidsList)
                {
                    var obj = objectSelector.Select(objectId);
                    if (obj == null)
                        continue;
                    var parent = objectSelector.Select(obj.ParentId);
                    if (parent == null)
                        continue;

                    // Iterates a copy because entries of obj.Access are reassigned inside the
                    // loop.
                    foreach (var pair in obj.Access.ToList())
                    {
                        Access access = pair.Value;
                        if (!access.IsInheritable)
                            continue;
                        if (!parent.Access.ContainsKey(pair.Key))
                            continue;
                        if (obj.IsSecret != parent.IsSecret)
                            continue;
                        var newAccess = pair.Value.Clone();
                        newAccess.IsInherited = true;
                        obj.Access[pair.Key] = newAccess;
                        updater.Update(obj);
                    }
                }
            }
        }
    }
}
