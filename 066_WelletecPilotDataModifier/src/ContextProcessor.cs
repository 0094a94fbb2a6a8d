/*
 * On a parent change, this rebuilds the Context list of the moved object and of its whole subtree:
 * each object's list becomes its parent's Context followed by the parent's id.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class ContextProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            var oldParentId = change.Old?.ParentId ?? Guid.Empty;
            var newParentId = change.New.ParentId;
            if (oldParentId != newParentId)
            {
                // An empty new parent id gives null, so the moved object's Context is simply
                // cleared.
                var newParent = await context.GetObjectAsync(newParentId);
                InvalidateContext(change.New, newParent, context);
                // The traversal pushes changed versions of objects, so each child sees its
                // parent's rebuilt Context. For example, with new parent P whose Context is [A],
                // the moved object gets [A, P] and its child gets [A, P, moved object].
                await context.TraverseChildrenAsync(change.New.Id, (storedObj, changedObj, parent) =>
                {
                    InvalidateContext(changedObj, parent, context);
                    return Task.FromResult(TraverseContinuation.Continue);
                });
            }
        }

        private void InvalidateContext(INObject newObj, INObject parent, IChangesDetectorContext context)
        {
            var objToSave = context.RequestChanging(newObj);
            objToSave.Context.Clear();
            if (parent != null)
            {
                objToSave.Context.AddRange(parent.Context);
                objToSave.Context.Add(parent.Id);
            }
        }
    }
}
