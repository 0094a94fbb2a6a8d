/*
 * Reacts to an edit of an existing agreement task that has reached OnValidation. Once every task
 * of its stage is OnValidation or Completed, it completes all of the stage's OnValidation tasks
 * through TaskAutoCompleteSwitcher. Newly created objects are ignored because Old is null.
 */
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    internal class TaskAutoCompleteProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            if (change.Old == null)
                return;

            var taskType = context.Metadata.Types.First(t => t.Name == "Task");
            if (change.New.TypeId != taskType.Id)
                return;

            var newObject = change.New;
            if (!newObject.IsAgreement())
                return;

            if (newObject.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"].IntValue != (int)State.OnValidation)
                return;

            var switcher = new TaskAutoCompleteSwitcher(context);
            if (!switcher.IsStageOnValidationOnCompleted(newObject))
                return;

            var tasksToCompleted = switcher.GetTasksToComplete(newObject);
            foreach (var task in tasksToCompleted)
            {
                // The same Dto is passed as old and new, so the completion version is built from
                // the task's current data.
                switcher.CompleteTask(new DChange(task.Dto, task.Dto));
            }
        }
    }
}
