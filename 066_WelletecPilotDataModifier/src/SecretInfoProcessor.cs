/*
 * When an object's secrecy setting changes, the new value is pushed down its subtree to
 * descendants that shared the old value.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class SecretInfoProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            // A missing old object counts as `Public`, so a newly created public object needs no
            // traversal.
            var oldSecretInfo = change.Old?.SecretInfo ?? SecretInfo.Public;
            var newSecretInfo = change.New.SecretInfo;
            if (oldSecretInfo == newSecretInfo)
                return;
            await context.TraverseChildrenAsync(change.New.Id, new ChildrenTraverser((INObject storedObj, INObject changedObj, INObject parent) =>
            {
                // A child with no stored version counts as `Public`. A child that differs from the
                // old parent value keeps its setting, and its whole subtree is skipped.
                var childSecretInfo = storedObj?.SecretInfo ?? SecretInfo.Public;
                if (childSecretInfo != oldSecretInfo)
                    return Task.FromResult(TraverseContinuation.SkipChildren);
                // For example, when a parent goes from `Public` to another value, each public
                // child is changed and then searched in turn.
                var requested = context.RequestChanging(changedObj);
                requested.SecretInfo = newSecretInfo;
                return Task.FromResult(TraverseContinuation.Continue);
            }));
        }
    }
}
