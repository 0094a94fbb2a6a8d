/*
 * Limits a review task to four transitions: assign, revoke, send a revoked task back to assigned,
 * and complete straight from assigned with no in-progress step.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    class StateManagerWithReviewTasks : StateManager
    {
        public StateManagerWithReviewTasks(State initialState) : base(initialState)
        {
            // Replaces the list the base constructor built, while the current state it set stays.
            _allowedActions = InitializeActions();
        }

        private IList<Transition> InitializeActions()
        {
            var allowedActions = new List<Transition>
            {
                new Transition(State.None, Action.SetAssigned, State.Assigned),
                new Transition(State.Assigned, Action.SetRevoked, State.Revoked),
                new Transition( State.Revoked, Action.SetSendForRework, State.Assigned),
                new Transition( State.Assigned, Action.SetCompleted, State.Completed) 
            };

            return allowedActions;
        }
    }
}
