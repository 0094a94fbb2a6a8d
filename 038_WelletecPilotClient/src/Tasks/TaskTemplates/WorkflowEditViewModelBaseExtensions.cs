/*
 * Converts a workflow edit view model into an SDK Workflow template. The kind is chosen from the
 * view model's runtime type. Title, description, auditors, stages with their executors and
 * deadlines, and attachments are then copied across, and for mixed workflows the autosign options
 * as well. Each deadline is stored both as a day offset from today and as the original date-time,
 * so the result depends on the day the conversion runs.
 */
using System;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK.TaskTemplates;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    [System.Obsolete]
    internal static class WorkflowEditViewModelBaseExtensions
    {
        public static Workflow ToWorkflow(this WorkflowViewModelBase vm)
        {
            var wf = new Workflow();
            wf.Kind = GetWorkflowKind(vm);
            wf.Title = vm.TaskTitle;
            wf.Description = vm.TaskDescription;

            foreach (var auditor in vm.AuditorsViewModel.ExecutorItems)
            {
                // Auditors carry only their position id into the template.
                var executor = new Participant { PositionId = auditor.ExecutorPositionId };
                wf.Auditors.Add(executor);
            }

            foreach (var stage in vm.Stages)
            {
                var sdkStage = new Stage();
                sdkStage.Kind = stage.GetSdkStageKind();
                // Every stage is stamped with version 2.
                sdkStage.Version = 2;

                foreach (var item in stage.ExecutorItems)
                {
                    var executor = new Executor();
                    executor.PositionId = item.ExecutorPositionId;
                    if (item.Deadline != null)
                    {
                        var deadline = (DateTime) item.Deadline;
                        executor.IsDeadlineSet = true;
                        // UTC deadlines are converted to local time first, so the offset counts
                        // local calendar days; a local deadline on the 15th with today the 12th
                        // gives 3, and a past deadline gives a negative number.
                        executor.DeadlineDays = ((deadline.Kind == DateTimeKind.Utc ? deadline.ToLocalTime() : deadline).Date - DateTime.Today).Days;
                        // The full value is stored as given, without the local conversion used for
                        // the day count.
                        executor.DeadlineTime = deadline;
                        executor.IsRelativeDeadline = item.IsRelativeDeadline;
                    }

                    // Only role-bearing executor items pass a role on; others leave Role at its
                    // default.
                    if (item is Dialogs.WorkflowEditView.Stages.ExecutorItems.ExecutorRoleItem execWithRole)
                    {
                        executor.Role = execWithRole.Role;
                    }

                    sdkStage.Executors.Add(executor);
                }

                wf.Stages.Add(sdkStage);
            }

            // attachments
            foreach (var attach in vm.AttachmentsManager.Attachments)
            {
                // Project files and folders are referenced as storage items; any other item type
                // becomes an object attachment.
                var source = attach.StorageItem.Type.IsProjectFileOrFolder()
                    ? AttachmentSource.PilotStorage
                    : AttachmentSource.Object;
                wf.Attachments.Add(new Attachment() {Id = attach.StorageItem.Id, Source = source});
            }

            if (vm is IMixedWorkflowViewModel agreementVm)
            {
                wf.AutosignOptions.Autosign = agreementVm.IsCheckedSignMeAs;

                // The role is copied only when autosign is on; otherwise it keeps the Workflow
                // default.
                if (wf.AutosignOptions.Autosign)
                {
                    wf.AutosignOptions.Role = agreementVm.SelectedRole;
                }
            }
            
            return wf;
        }

        private static WorkflowKind GetWorkflowKind(WorkflowViewModelBase vm)
        {
            // The mixed check comes first, so a view model that also matches a review type is
            // reported as an agreement.
            if (vm is IMixedWorkflowViewModel)
                return WorkflowKind.Agreement;

            if (vm is NewReviewWorkflowViewModel || vm is CopyReviewWorkflowViewModel)
                return WorkflowKind.Review;

            return WorkflowKind.Regular;
        }
    }
}
