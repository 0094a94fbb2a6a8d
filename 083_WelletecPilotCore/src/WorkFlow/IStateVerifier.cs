/*
 * Finds the allowed transition from a verifier's current state to a proposed state or action.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow
{
    public interface IStateVerifier
    {
        Transition GetTransitionTo(State proposedState);
        Transition GetTransitionTo(Action proposedAction);
        bool CanMoveNext(State state);
    }
}
