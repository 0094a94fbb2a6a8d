/*
 * Restarts the parent chain of a task root context object when its next-task state leaves a
 * completion state for any state other than revoked or NONE.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    internal class NextTaskRestartProcessor : TaskProcessorBase
    {
        public NextTaskRestartProcessor(TypeCache types, IModifierBackend backend, IModifierBase modifier, IAutomationServiceProvider automationServiceProvider)
            : base(types, backend, modifier, new Dictionary<string, string>(), automationServiceProvider)
        {
        }

        public void Process(INChange change)
        {
            if (change.Old == null || !_types.IsTaskRootContextType(change.New.TypeId))
                return;

            var oldState = change.Old.GetNextTaskState();
            // Only a move out of a state TypeCache counts as a completion state qualifies.
            if (!_types.IsCompletionState(oldState))
                return;

            var newState = change.New.GetNextTaskState();
            if (newState == SystemStates.TASK_REVOKED_STATE_ID || newState == SystemStates.NONE_STATE_ID)
                return;

            // A local variable is needed because TryRestartParentRecursive takes the object by ref
            // and can reassign it.
            var obj = change.New;
            TryRestartParentRecursive(ref obj);
        }
    }
}
