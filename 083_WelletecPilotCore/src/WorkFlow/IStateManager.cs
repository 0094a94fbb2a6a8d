/*
 * Task state machine contract: look up transitions by action or target state, apply them, and read
 * the current state.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow
{
    public interface IStateManager
    {
        bool MoveNext(Action action);
        bool MoveNext(State proposedState);
        Transition GetTransitionTo(State proposedState);
        Transition GetTransitionTo(Action proposedAction);
        State Current { get; }
    }
}
