/*
 * When an object's inheritable access list changes, rewrites the access of its descendants through
 * the changes context, skipping subtrees whose SecretInfo differs from their parent's.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    class InheritableAccessProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            // A newly created object has no old version, so any inheritable access it has counts
            // as a change.
            var prev = change.Old != null ? change.Old.InheritableAccess() : Enumerable.Empty<AccessRecord>();
            var curr = change.New.InheritableAccess();
            if (prev.SequenceEqual(curr))
                return;

            context.TraverseChildren(change.New.Id,
                (storedObj, changedObj, parent) =>
                {
                    // Returning SkipChildren leaves this child and everything below it untouched.
                    if (changedObj.SecretInfo != parent.SecretInfo)
                        return TraverseContinuation.SkipChildren;

                    var newObj = context.RequestChanging(changedObj);
                    newObj.Access.RemoveAll(x => x.IsInherited(newObj.Id));
                    newObj.Access.AddDistinct(parent.InheritableAccess());
                    return TraverseContinuation.Continue;
                });
        }
    }
}
