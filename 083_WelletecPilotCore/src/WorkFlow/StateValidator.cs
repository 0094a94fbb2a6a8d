/*
 * Decides whether a person may perform a transition on a task: administrators and holders of the
 * initiator position always may, others only as the executor.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class StateValidator
    {
        public static bool PermissionValidator(WorkFlowTask workFlowTask, Transition transition, INPerson person)
        {
            if (person.IsAdmin)
                return true;

            var isInitiator = IsCurrentPersonInitiator(person, workFlowTask.TaskInitiatorPositionId);
            if (isInitiator)
                return true;

            // The executor match checks the person's org units, not positions as for the
            // initiator.
            var isExecutor = IsCurrentPersonExecutor(person, workFlowTask.TaskExecutorPositionId);
            if (!isExecutor)
                return false;

            // An executor may keep the state unchanged except on a revoked task.
            if (transition.FromState == transition.ToState && transition.FromState != State.Revoked)
                return true;

            // Leaving Assigned or InProgress is allowed unless it revokes; InProgress to Completed
            // passes, InProgress to Revoked and OnValidation to Completed do not.
            if ((transition.FromState == State.Assigned || transition.FromState == State.InProgress) &&
                transition.ToState != State.Revoked)
                return true;

             return false;
        }

        private static bool IsCurrentPersonInitiator(INPerson person, long taskInitiatorId)
        {
            return person.Positions.Any(x => x == taskInitiatorId);
        }

        private static bool IsCurrentPersonExecutor(INPerson person, long taskExecutorId)
        {
            return person.AllOrgUnits.Any(x => x == taskExecutorId);
        }
    }
}
