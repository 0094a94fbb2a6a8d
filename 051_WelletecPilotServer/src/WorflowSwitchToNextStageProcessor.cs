/*
 * Whenever a change leaves a Task object in the Completed state, this processor repeatedly
 * activates the next workflow tasks and auto-completes those that qualify. Unlike the other
 * processors it has no Old check, so creating a task that is already Completed also triggers it.
 */
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    internal class WorflowSwitchToNextStageProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            var taskType = context.Metadata.Types.First(t => t.Name == "Task");
            if (change.New.TypeId != taskType.Id)
                return;

            if (change.New.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"].IntValue != (int)State.Completed)
                return;

            var stageSwitcher = new WorkFlowNextStageSwitcher(context.Metadata, context);
            ProcessAutocomplete(stageSwitcher, change.New, context);
        }

        private void ProcessAutocomplete(WorkFlowNextStageSwitcher stageSwitcher, INObject task, IChangesDetectorContext context)
        {
            // The loop exits only when GetTasksToActivate returns no tasks; each pass builds a
            // fresh TaskAutoCompleteSwitcher over the same context.
            while (true)
            {
                var tasksToActivate = stageSwitcher.GetTasksToActivate(task);
                if (!tasksToActivate.Any())
                    break;

                var assingedTasks = stageSwitcher.ActivateTasks(tasksToActivate);
                var autoCompleteSwitcher = new TaskAutoCompleteSwitcher(context);
                autoCompleteSwitcher.CompleteAssignedTasks(assingedTasks);
            }
        }
    }
}
