/*
 * Removes direct subscribers whom an object already reaches through its context. A first full pass
 * records, for each object with subscribers, those that are in peopleIds. A second pass over the
 * objects from the guid selector removes from each recorded set every subscriber also recorded for
 * an id in the object's context, and saves the cut-down set. The returned map holds these same
 * reduced sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20241204_Subscribers
    {
        /// <summary>
        /// Удаляет наследуемых получателей, если они указаны напрямую
        /// </summary>
        public static async Task<IReadOnlyDictionary<Guid, HashSet<int>>> RemoveInheritedSubscribersAndGetDirectOnlyAsync(HashSet<int> peopleIds, IObjectsAllSelectorLimit selectorLimit, IObjectsGuidsSelector guidsSelector, Func<DObject, Task> updater)
        {
            var subscribers = new Dictionary<Guid, HashSet<int>>();
            foreach (var obj in selectorLimit.Enumerate(CancellationToken.None))
            {
                if (!obj.Subscribers.Any()) continue;

                var objSubscribers = new HashSet<int>(obj.Subscribers);
                objSubscribers.IntersectWith(peopleIds);
                subscribers[obj.Id] = objSubscribers;
            }

            const int takeNum = 10000;
            var objectsToUpdate = selectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, takeNum);
            foreach (var obj in objectsToUpdate)
            {
                if (!obj.Subscribers.Any()) continue;

                var objSubscribers = subscribers[obj.Id];
                foreach (var subscriber in obj.Subscribers)
                {
                    // This reads the shared map, so a context object already handled earlier in
                    // this pass is checked against its reduced set.
                    if (!obj.Context.Any(ctx => subscribers.TryGetValue(ctx, out var ctxSubscribers) && ctxSubscribers.Contains(subscriber)))
                        continue;

                    objSubscribers.Remove(subscriber);
                }

                // The counts also differ when a subscriber is outside peopleIds. For example,
                // subscribers {1,2,9}, peopleIds {1,2}, with 2 recorded on a context object: the
                // set {1,2} becomes {1}, 1 differs from 3, and the object keeps only {1}.
                if (objSubscribers.Count == obj.Subscribers.Count)
                    continue;

                obj.Subscribers.IntersectWith(objSubscribers);
                await updater(obj);
            }

            return subscribers;
        }
    }
}
