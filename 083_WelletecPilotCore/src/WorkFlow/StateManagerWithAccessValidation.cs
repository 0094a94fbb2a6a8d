/*
 * Wraps another state manager so every move is checked against a permission callback first, while
 * lookups and the current state pass straight through to the wrapped manager. A move looks up the
 * transition, throws if there is none, asks the callback, and only then lets the wrapped manager
 * move; a refusal throws instead of returning false.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class StateManagerWithAccessValidation : IStateManager
    {
        private readonly IStateManager _stateManager;
        private readonly Func<Transition, bool> _checkPermission;

        public StateManagerWithAccessValidation(IStateManager stateManager, Func<Transition, bool> checkPermission)
        {
            if (stateManager == null)
                throw new ArgumentNullException(nameof(stateManager));
            if (checkPermission == null)
                throw new ArgumentNullException(nameof(checkPermission));

            _stateManager = stateManager;
            _checkPermission = checkPermission;
        }

        /// <summary>
        /// Builds the callback from the task and person, so each check hands the state validator
        /// this task, the proposed transition and this person.
        /// </summary>
        public StateManagerWithAccessValidation(IStateManager stateManager, WorkFlowTask workFlowTask, DPerson person)
        {
            if (stateManager == null)
                throw new ArgumentNullException(nameof(stateManager));
            if (workFlowTask == null)
                throw new ArgumentNullException(nameof(workFlowTask));
            if (person == null)
                throw new ArgumentNullException(nameof(person));

            _stateManager = stateManager;
            _checkPermission = (tran) => StateValidator.PermissionValidator(workFlowTask, tran, person);
        }

        public bool MoveNext(Action action)
        {
            var transition = GetTransitionTo(action);
            // Checked before the callback, so the callback never receives a null transition.
            if (transition == null)
                throw new InvalidOperationException("No such transition in state machine");

            var result = _checkPermission(transition);
            if (result)
                return _stateManager.MoveNext(action);
            // Denial throws rather than returning false, because the plain manager's false means
            // the move left the state unchanged.
            throw new InvalidOperationException("Access is denied");
        }

        /// <summary>
        /// Same order as the action overload: lookup, existence check, permission, then the wrapped
        /// move.
        /// </summary>
        public bool MoveNext(State state)
        {
            var transition = GetTransitionTo(state);
            if (transition == null)
                throw new InvalidOperationException("No such transition in state machine");

            var result = _checkPermission(transition);
            if (result)
                return _stateManager.MoveNext(state);
            throw new InvalidOperationException("Access is denied");
        }

        public State Current
        {
            get { return _stateManager.Current; }
        }

        public Transition GetTransitionTo(State state)
        {
            return _stateManager.GetTransitionTo(state);
        }

        public Transition GetTransitionTo(Action proposedAction)
        {
            return _stateManager.GetTransitionTo(proposedAction);
        }
    }
}
