/*
 * Rebuilds the Context list of an object and all its descendants when its parent id changes,
 * including a newly created object placed under a parent. Each object's list becomes its parent's
 * list followed by the parent id, applied top down so every child copies an already updated
 * parent.
 */
#region

using System;

using Welletec.Pilot.DataClasses;

#endregion

namespace Welletec.Pilot.Core
{
    internal class ContextProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            var oldParentId = change.Old?.ParentId ?? Guid.Empty;
            var newParentId = change.New.ParentId;

            // A new object has no Old, so its old parent counts as Guid.Empty; it is processed
            // unless its new parent is empty too.
            if (oldParentId != newParentId)
            {
                var parent = context.GetObject(newParentId);
                InvalidateContext(change.New, parent, context);
                context.TraverseChildrenAsync(change.New.Id, (storedObj, changedObj, _parent) =>
                {
                    InvalidateContext(changedObj, _parent, context);
                    return TraverseContinuation.Continue;
                }).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Example: a parent P whose Context is [R] gives the object the Context [R, P]; with no
        /// parent the list ends up empty.
        /// </summary>
        private void InvalidateContext(INObject newObj, INObject parent, IChangesDetectorContext context)
        {
            var dObject = context.RequestChanging(newObj);
            dObject.Context.Clear();
            if (parent != null)
            {
                dObject.Context.AddRange(parent.Context);
                dObject.Context.Add(parent.Id);
            }
        }
    }
}
