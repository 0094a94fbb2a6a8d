/*
 * Transition table for Acquaintance tasks: Assigned leads straight to Completed with no InProgress
 * step, and a revoked task can be sent back to Assigned.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    internal class StateVerifierWithReviewTasks : StateVerifier
    {
        public StateVerifierWithReviewTasks(State initialState) : base(initialState)
        {
            // Overwrites the table built by the base constructor; the starting state set there
            // stays.
            _allowedActions = InitializeActions();
        }

        private IList<Transition> InitializeActions()
        {
            var actions = new List<Transition>();

            actions.Add(new Transition(State.None, Action.SetAssigned, State.Assigned));
            actions.Add(new Transition(State.Assigned, Action.SetRevoked, State.Revoked));
            actions.Add(new Transition(State.Revoked, Action.SetSendForRework, State.Assigned));
            actions.Add(new Transition(State.Assigned, Action.SetCompleted, State.Completed));

            return actions;
        }
    }
}
