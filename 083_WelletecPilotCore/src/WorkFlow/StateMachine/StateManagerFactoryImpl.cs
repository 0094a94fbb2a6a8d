/*
 * Builds a task's state manager: review tasks get the review transition set, others the
 * validation-stage or plain set by the task's flag, and a given permission check wraps the result.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    public class StateManagerFactoryImpl : IStateManagerFactory
    {
        public IStateManager Create(WorkFlowTask workFlowTask, State? initiaState = null, Func<Transition, bool> checkPermission = null)
        {
            // With no initial state passed, the machine starts from the task's stored state.
            initiaState = initiaState ?? workFlowTask.State;

            IStateManager manager = null;
            if (workFlowTask.Kind == TaskKind.Review)
                manager = new StateManagerWithReviewTasks(initiaState.Value);
            else
            {
                manager = workFlowTask.WithValidationPhase 
                    ? new StateManagerWithValidationStage(initiaState.Value) 
                    : new StateManager(initiaState.Value);
            }

            return checkPermission == null ? manager : (IStateManager) new StateManagerWithAccessValidation(manager, checkPermission);
        }
    }
}
