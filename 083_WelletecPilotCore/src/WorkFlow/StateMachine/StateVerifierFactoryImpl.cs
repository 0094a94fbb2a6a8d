/*
 * Chooses the transition table that matches a task's kind and validation flag, starting from the
 * given state or else the task's own State.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    public class StateVerifierFactoryImpl : IStateManagerFactory
    {
        public IStateVerifier Create(WorkFlowTask workFlowTask, State? initiaState = null, Func<Transition, bool> checkPermission = null)
        {
            var initState = initiaState ?? workFlowTask.State;
            IStateVerifier stateManager = null;
            // Kind takes precedence: an Acquaintance task uses the review lifecycle even when
            // WithValidationPhase is set.
            if (workFlowTask.Kind == TaskKind.Acquaintance)
                stateManager = new StateVerifierWithReviewTasks(initState);
            else
            {
                // Non-acquaintance tasks with a validation phase get the table that passes through
                // OnValidation; others get the plain table.
                stateManager = workFlowTask.WithValidationPhase
                    ? new StateVerifierWithValidationStage(initState)
                    : new StateVerifier(initState);
            }

            // Given a callback, the result is wrapped so every lookup is also checked against it.
            return checkPermission == null 
                ? stateManager 
                : new StateVerifierWithAccessValidation(stateManager, checkPermission);
        }
    }
}
