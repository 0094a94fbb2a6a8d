/*
 * When an object moves into or out of InRecycleBin, this copies its new StateInfo onto every
 * descendant reached by the traversal.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class InRecycleBinProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            var oldState = change.Old?.StateInfo.State ?? ObjectState.Alive;
            var newState = change.New.StateInfo.State;
            // A new object counts as Alive. Only a change in state where one side is InRecycleBin
            // goes on.
            if (oldState == newState || 
                oldState != ObjectState.InRecycleBin && newState != ObjectState.InRecycleBin)
                return;

            await context.TraverseChildrenAsync(change.New.Id, (storedObj, changedObj, parent) =>
            {
                var newObj = context.RequestChanging(changedObj);
                // The root's whole StateInfo is copied, not only the state value.
                newObj.StateInfo.SetState(change.New.StateInfo);
                return Task.FromResult(TraverseContinuation.Continue);
            });
        }
    }
}
