/*
 * Recomputes each object's Context as the set of all its ancestor ids. The first pass maps every
 * object id to its parent id. The second pass walks that map upward for each object. An object is
 * saved only when its stored Context differs from the computed set, ignoring order.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Server.UpdateScripts.Scripts.Databases.Migrator;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20200204 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200204;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // Must be complete before the second pass, since an object's ancestors may be
                // enumerated after it.
                var childToParent = new Dictionary<Guid, Guid>();

                foreach (var objId in objectSelectorLimit.Enumerate(CancellationToken.None))
                {
                    childToParent[objId.Id] = objId.ParentId;
                }

                foreach (var obj in objectSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    var parents = new HashSet<Guid>();
                    var id = obj.Id;

                    // For chain C→B→A→empty, C gets {B, A}: the object's own id is never included.
                    // The walk also stops at an id missing from the map.
                    while (id != Guid.Empty)
                    {
                        Guid parent;
                        if (!childToParent.TryGetValue(id, out parent) || parent == Guid.Empty)
                            break;

                        // A repeated ancestor ends the walk, so a parent loop cannot spin forever.
                        // Ancestors collected before the repeat are kept.
                        if (!parents.Add(parent))
                        {
                            // cycle prevention
                            break;
                        }
                        id = parent;
                    }

                    // Comparison ignores order, so a Context holding the same ids in another order
                    // is not rewritten.
                    if (!parents.SequenceEqualIgnoreOrder(obj.Context))
                    {
                        obj.Context.Clear();
                        obj.Context.AddRange(parents);
                        await objectUpdater.UpdateAsync(obj);
                    }
                }
            }
        }
    }
}
