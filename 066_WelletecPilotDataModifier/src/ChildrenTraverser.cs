/*
 * Async callback that receives a stored object, a changed object and a parent object, and returns
 * a TraverseContinuation; IChangesDetectorContext.TraverseChildrenAsync takes one.
 */
namespace Welletec.Pilot.DataModifier
{
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;

    public delegate Task<TraverseContinuation> ChildrenTraverser(
            INObject storedObj,
            INObject changedObj,
            INObject parent
        );
}
