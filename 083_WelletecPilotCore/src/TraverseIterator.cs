/*
 * Defines the callback for a traversal over stored and changed objects with their parent; its
 * return value says whether to descend into the children.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public enum TraverseContinuation
    {
        Continue = 0,
        SkipChildren = 1
    }

    public delegate TraverseContinuation ChildrenTraverser(INObject storedObj, INObject changedObj, INObject parent);
}
