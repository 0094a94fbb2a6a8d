/*
 * Plain task lifecycle: None to Assigned, then InProgress and Completed, with revocation from
 * Assigned or InProgress and rework from Revoked back to Assigned. A verifier is fixed at one
 * current state and only answers lookups; it never moves to another state.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class StateVerifier : IStateVerifier
    {
        private State _currentState;
        /// <summary>
        /// Subclasses replace this list in their constructors to define other lifecycles.
        /// </summary>
        protected IList<Transition> _allowedActions;

        public StateVerifier(State initialState)
        {
            _currentState = initialState;
            _allowedActions = InitializeActions();
        }

        private IList<Transition> InitializeActions()
        {
            var actions = new List<Transition>()
            {
                new Transition(State.None, Action.SetAssigned, State.Assigned),
                new Transition(State.Assigned, Action.SetRevoked, State.Revoked),
                new Transition(State.Assigned, Action.SetInProgress, State.InProgress),
                new Transition(State.InProgress, Action.SetCompleted, State.Completed),
                new Transition(State.InProgress, Action.SetRevoked, State.Revoked),
                new Transition(State.Revoked, Action.SetSendForRework, State.Assigned)
            };

            return actions;
        }

        public bool CanMoveNext(State state)
        {
            return GetTransitionTo(state) != null;
        }

        public virtual Transition GetTransitionTo(Action proposedAction)
        {
            // Returns the first matching entry or null; null means the move is not allowed from
            // the current state.
            return _allowedActions.FirstOrDefault(allowedAction => allowedAction.FromState == _currentState && allowedAction.Action == proposedAction);
        }
        
        public virtual Transition GetTransitionTo(State proposedState)
        {
            return _allowedActions.FirstOrDefault(allowedAction => allowedAction.FromState == _currentState && allowedAction.ToState == proposedState);
        }
    }
}
