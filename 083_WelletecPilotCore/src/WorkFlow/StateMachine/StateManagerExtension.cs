/*
 * Reports whether a move is possible by asking the manager for a matching transition from its
 * current state, without changing that state.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    public static class StateManagerExtension
    {
        public static bool CanMoveNext(this IStateManager manager, Action action)
        {
            return manager.GetTransitionTo(action) != null;
        }
        public static bool CanMoveNext(this IStateManager manager, State state)
        {
            return manager.GetTransitionTo(state) != null;
        }
    }
}
