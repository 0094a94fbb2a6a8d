/*
 * Cascades a move into or out of the Deleted state to every descendant of the changed object,
 * copying the object's new state info onto each one. Processing is skipped when the state did not
 * change or when neither the old nor the new state is Deleted.
 */
namespace Welletec.Pilot.Core
{
    using Welletec.Pilot.DataClasses;

    internal class InRecycleBinProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            var oldState = change.Old?.StateInfo.State ?? ObjectState.None;
            var newState = change.New.StateInfo.State;
            if (oldState == newState || (oldState != ObjectState.Deleted && newState != ObjectState.Deleted))
                return;

            context.TraverseChildrenAsync(change.New.Id, (storedObj, changedObj, parent) =>
            {
                var dObject = context.RequestChanging(changedObj);
                dObject.StateInfo.SetState(change.New.StateInfo);
                return TraverseContinuation.Continue;
            }).GetAwaiter().GetResult();
        }
    }
}
