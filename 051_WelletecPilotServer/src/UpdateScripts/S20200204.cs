/*
 * Recomputes each object's Context as the set of its ancestor ids. The first pass loads every
 * object's parent into a map. The second pass climbs that map from each object and collects the
 * parents it meets. An object is saved only when the collected set differs from its stored
 * Context, ignoring order.
 */
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200204 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200204;

        public override async Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();

            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // The full map is built before any update, so every ancestor walk sees all objects
                // no matter the enumeration order.
                var childToParent = new Dictionary<Guid, Guid>();
                foreach (var obj in objectSelectorLimit.Enumerate(CancellationToken.None))
                {
                    childToParent[obj.Id] = obj.ParentId;
                }

                foreach (var obj in objectSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    var context = new HashSet<Guid>();
                    var currentId = obj.Id;
                    while (currentId != Guid.Empty)
                    {
                        // The walk ends at a root (empty parent) or at an id missing from the map.
                        if (!childToParent.TryGetValue(currentId, out var parentId) || parentId == Guid.Empty)
                            break;

                        // A repeated parent means a cycle, and stopping here prevents an endless
                        // loop. For example, with A→B→A, starting at A collects B, then A, and
                        // stops when B repeats.
                        if (!context.Add(parentId))
                            break;

                        currentId = parentId;
                    }

                    // Comparing without order means a different ordering alone never triggers a
                    // write.
                    if (!Welletec.Pilot.Common.SequenceExtensions.SequenceEqualIgnoreOrder(context, obj.Context))
                    {
                        obj.Context.Clear();
                        obj.Context.AddRange(context);
                        await objectUpdater.UpdateAsync(obj);
                    }
                }
            }
        }
    }
}
