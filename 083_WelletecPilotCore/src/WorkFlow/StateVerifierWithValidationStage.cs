/*
 * Lifecycle for tasks with a validation phase: work goes from InProgress to OnValidation rather
 * than straight to Completed, and from there it is completed, returned to Assigned, or revoked.
 * Revocation and rework from Revoked match the plain table.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class StateVerifierWithValidationStage : StateVerifier
    {
        public StateVerifierWithValidationStage(DataClasses.State initialState) : base(initialState)
        {
            // Overwrites the base table after the base constructor has stored the starting state,
            // so lookups use only this list.
            _allowedActions = InitializeActions();
        }

        private IList<Transition> InitializeActions()
        {
            var actions = new List<Transition>();

            actions.Add(new Transition(DataClasses.State.None, Action.SetAssigned, DataClasses.State.Assigned));
            actions.Add(new Transition(DataClasses.State.Assigned, Action.SetRevoked, DataClasses.State.Revoked));
            actions.Add(new Transition(DataClasses.State.Assigned, Action.SetInProgress, DataClasses.State.InProgress));
            actions.Add(new Transition(DataClasses.State.InProgress, Action.SetRevoked, DataClasses.State.Revoked));
            // This is the only way forward from InProgress other than revoking; the plain
            // InProgress to Completed entry is absent.
            actions.Add(new Transition(DataClasses.State.InProgress, Action.SetOnValidation, DataClasses.State.OnValidation));
            actions.Add(new Transition(DataClasses.State.Revoked, Action.SetSendForRework, DataClasses.State.Assigned));
            actions.Add(new Transition(DataClasses.State.OnValidation, Action.SetCompleted, DataClasses.State.Completed));
            actions.Add(new Transition(DataClasses.State.OnValidation, Action.SetReturnedAfterValidation, DataClasses.State.Assigned));
            actions.Add(new Transition(DataClasses.State.OnValidation, Action.SetRevoked, DataClasses.State.Revoked));

            return actions;
        }
    }
}
