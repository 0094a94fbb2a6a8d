using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using System.Linq;

namespace Welletec.Pilot.Core.WorkFlow
{
    /// <summary>
    /// Predefined state machine for work flow task,
    /// Do not include state machine for 'validation' state
    /// <see cref="StateManagerWithValidationStage"/> for more
    /// </summary>
    public class StateManager : IStateManager
    {
        /// <summary>
        /// Holds the only mutable state; no locking, so one instance is meant for one caller at a
        /// time.
        /// </summary>
        private State _currentState;
        /// <summary>
        /// Protected so subclasses can replace the table in their constructor; lookups use the
        /// first match, so a (from, action) or (from, to) pair should appear once.
        /// </summary>
        protected IList<Transition> _allowedActions;

        public StateManager(State initialState)
        {
            _currentState = initialState;
            // Calls this class's private InitializeActions; subclasses overwrite the field
            // afterwards, so this default table is built and then discarded for them.
            _allowedActions = InitializeActions();
        }

        /// <summary>
        /// Find out if there is allowed transition from one <see cref="State"/> to another.
        /// This predefined list of transitions could not be changed etc. because of potential pilot dependences
        /// </summary>
        /// <returns>List of allowed transitions</returns>
        private IList<Transition> InitializeActions()
        {
            return new List<Transition>
            {
                new Transition(State.None, Action.SetAssigned, State.Assigned),
                new Transition(State.Assigned, Action.SetRevoked, State.Revoked),
                new Transition(State.Assigned, Action.SetInProgress, State.InProgress),
                new Transition(State.InProgress, Action.SetCompleted, State.Completed),
                new Transition(State.InProgress, Action.SetRevoked, State.Revoked),
                new Transition(State.Revoked, Action.SetSendForRework, State.Assigned)
            };
        }

        /// <summary>
        /// Try to switch current state with specific <see cref="Action"/>, if transition allowed
        /// </summary>
        /// <param name="action">Specified action</param>
        /// <returns>true if transition success</returns>
        public virtual bool MoveNext(Action action)
        {
            // A null transition (action not allowed from the current state) makes Move throw
            // rather than return false.
            Transition transition = GetTransitionTo(action);
            return Move(transition);
        }

        /// <summary>
        /// Try to switch current state with specific <see cref="State"/>, if transition allowed
        /// </summary>
        /// <param name="state">Specified state</param>
        /// <returns>true if transition success</returns>
        public virtual bool MoveNext(State state)
        {
            Transition transition = GetTransitionTo(state);
            return Move(transition);
        }

        /// <summary>
        /// Move to specified state
        /// </summary>
        /// <param name="transition">Allowed transition</param>
        /// <returns>true if transition success</returns>
        private bool Move(Transition transition)
        {
            // Disallowed moves throw; the bool result never signals rejection.
            if (transition == null)
                throw new InvalidOperationException("Invalid finite machine transition");
            State nextState = transition.ToState;

            // False only when the transition leads back to the current state; no entry in these
            // tables does, but a custom table could.
            bool isChanged = !Equals(nextState, _currentState);
            _currentState = nextState;
            return isChanged;
        }

        public virtual State Current
        {
            get { return _currentState; }
        }

        /// <summary>
        /// Get transition by action from current <see cref="State"/>
        /// </summary>
        /// <param name="proposedAction">Specified action</param>
        /// <returns>Allowed transition or null if no transition is allowed</returns>
        public virtual Transition GetTransitionTo(Action proposedAction)
        {
            // Matches on the current state only; the initial state is never checked against the
            // table, so a state absent from it yields null for every action.
            return _allowedActions.FirstOrDefault(allowedAction =>
                    allowedAction.FromState == _currentState && allowedAction.Action == proposedAction);
        }

        /// <summary>
        /// Get transition by new <see cref="State"/> from current <see cref="State"/>
        /// </summary>
        /// <param name="proposedState">Specified state</param>
        /// <returns>Allowed transition or null if no transition is allowed</returns>
        public virtual Transition GetTransitionTo(State proposedState)
        {
            // With several entries from one state to the same target, the first listed wins; e.g.
            // from OnValidation both SetCompleted and SetReturnedAfterValidation are distinct
            // targets, so no clash here.
            return _allowedActions.FirstOrDefault(allowedAction =>
                allowedAction.FromState == _currentState && allowedAction.ToState == proposedState);
        }
    }
}
