/*
 * Reacts to a change on a task root context object by handing it to the base class's recursive
 * parent auto-complete. This happens only when the object's next-task state actually changed or
 * the object is new.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class NextTaskAutoCompleteProcessor : TaskProcessorBase
    {
        public NextTaskAutoCompleteProcessor(TypeCache types, IModifierBackend backend, IModifierBase modifier, Dictionary<string, string> completeTransitionRules, IAutomationServiceProvider automationServiceProvider)
            : base(types, backend, modifier, completeTransitionRules, automationServiceProvider)
        {
        }

        public Task ProcessAsync(INChange change)
        {
            // Changes to objects of any other type are ignored.
            if (!_types.IsTaskRootContextType(change.New.TypeId))
                return Task.CompletedTask;

            var newState = change.New.GetNextTaskState();
            // A null Old means there is no earlier state to compare, so the parent walk always
            // runs.
            if (change.Old != null)
            {
                var oldState = change.Old.GetNextTaskState();
                if (oldState == newState)
                    return Task.CompletedTask;
            }

            return TryAutoCompleteParentRecursiveAsync(change.New, true);
        }
    }
}
