/*
 * Pushes a change in an object's subscriber ids down to all children it traverses, adding and
 * removing only the difference.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    class SubscribersProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            // A missing old state means every new subscriber counts as added.
            var oldSubs = change.Old?.Subscribers ?? Enumerable.Empty<int>();
            var newSubs = change.New.Subscribers;
            if (oldSubs.SequenceEqual(newSubs))
                return;

            // ToList computes each difference once, not again for every child.
            var addedSubscribers = newSubs.Except(oldSubs).ToList();
            var removedSubscribers = oldSubs.Except(newSubs).ToList();

            context.TraverseChildren(change.New.Id, (storedObj, changedObj, parent) =>
            {
                var changed = context.RequestChanging(changedObj);
                // Only the delta is applied, so children keep subscribers they had on their own.
                changed.Subscribers.UnionWith(addedSubscribers);
                changed.Subscribers.ExceptWith(removedSubscribers);
                context.RequestChanging(changed);

                return TraverseContinuation.Continue;
            });
        }
    }
}
