/*
 * When a changed object gains a signature on its XPS-like file, completes the agreement tasks that
 * have it as an attachment. It then activates the following tasks and auto-completes those that
 * qualify.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    internal class TaskSignCompletionProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            if (change.Old == null)
                return;

            var newXpsFile = change.New.ActualFileSnapshot.Files.FirstOrDefault(x => FileExtensionHelper.IsXpsAlike(x.Name));
            if (newXpsFile == null)
                return;

            var signedOnlyByOldSignature = false;
            var oldXpsFile = change.Old.ActualFileSnapshot.Files.FirstOrDefault(x => FileExtensionHelper.IsXpsAlike(x.Name));
            // The flag becomes true when the old version had no XPS-like file, or when the count
            // of signatures with a Sign rises, for example from one to two; otherwise processing
            // stops.
            if (oldXpsFile == null)
            {
                signedOnlyByOldSignature = true;
            }
            else if (newXpsFile.Signatures.Count(x => x.Sign != null) > oldXpsFile.Signatures.Count(x => x.Sign != null))
            {
                signedOnlyByOldSignature = true;
            }

            if (!signedOnlyByOldSignature)
                return;

            var taskIds = change.New.Relations
                .Where(x => x.Type == RelationType.TaskAttachments)
                .Select(x => x.TargetId)
                .ToArray();

            if (taskIds.Length == 0)
                return;

            var switcher = new TaskAutoCompleteSwitcher(context);
            foreach (var taskId in taskIds)
            {
                var task = context.GetObject(taskId);
                if (!task.IsAgreement())
                    continue;

                // CompleteTask returns false and changes nothing unless the task is OnValidation,
                // its stage is ready and no signature is pending.
                var completed = switcher.CompleteTask(task);
                if (completed)
                {
                    ProcessAutocomplete(task, context);
                }
            }
        }

        private void ProcessAutocomplete(INObject task, IChangesDetectorContext context)
        {
            WorkFlowNextStageSwitcher stageSwitcher = new WorkFlowNextStageSwitcher(context.Metadata, context);
            // Each pass activates the next tasks for this task and auto-completes the assigned
            // ones; the loop exits only when GetTasksToActivate returns nothing.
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
