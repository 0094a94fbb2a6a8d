using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow
{
    /// <summary>
    /// Predefined state machine for work flow task with 'validation'
    /// Validations needed to prevent completion without sufficient conditions, e.g. no one supposed to complete task without manager's approvement
    /// This approach could be also applied to another sufficient conditions so this opportunity is open for creating state machines with sufficient conditions for another kinds of tasks
    /// To create new state machine used another predefined state machine as initial setting and interface <see cref="IStateManager"/> as base
    /// </summary>
    public class StateManagerWithValidationStage : StateManager
    {
        /// <summary>
        /// The base constructor first builds the plain table; this line replaces it with the
        /// version that adds the validation step.
        /// </summary>
        public StateManagerWithValidationStage(State initialState)
            : base(initialState)
        {
            _allowedActions = InitializeActions();
        }

        /// <summary>
        /// Find out if there is allowed transition from one <see cref="State"/> to another.
        /// This predefined list of transitions could not be changed etc. because of potential pilot dependences
        /// </summary>
        /// <returns>List of allowed transitions</returns>
        private IList<Transition> InitializeActions()
        {
            // Completed is reachable only from OnValidation, so a task in progress must pass
            // validation before it can be completed.
            var allowedActions = new List<Transition>();
            allowedActions.Add(new Transition(State.None, Action.SetAssigned, State.Assigned));
            allowedActions.Add(new Transition(State.Assigned, Action.SetRevoked, State.Revoked));
            allowedActions.Add(new Transition(State.Assigned, Action.SetInProgress, State.InProgress));
            allowedActions.Add(new Transition(State.InProgress, Action.SetRevoked, State.Revoked));
            allowedActions.Add(new Transition(State.InProgress, Action.SetOnValidation, State.OnValidation));
            allowedActions.Add(new Transition(State.Revoked, Action.SetSendForRework, State.Assigned));
            allowedActions.Add(new Transition(State.OnValidation, Action.SetCompleted, State.Completed));
            // Returning after validation goes back to Assigned, not InProgress, so work has to be
            // started again with SetInProgress.
            allowedActions.Add(new Transition(State.OnValidation, Action.SetReturnedAfterValidation, State.Assigned));
            allowedActions.Add(new Transition(State.OnValidation, Action.SetRevoked, State.Revoked));
            return allowedActions;
        }
    }
}
