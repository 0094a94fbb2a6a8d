/*
 * Read-only variant of the review stage view model that hides executors, reports itself read-only
 * and refuses new executors, and leaves everything else to ReviewStageViewModel. Because it
 * derives from ReviewStageViewModel, StageViewModelExtensions.GetStageKind still classifies it as
 * TaskKind.Review.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages;
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    [Obsolete]
    class EditReviewStageViewModel : ReviewStageViewModel
    {
        public EditReviewStageViewModel(IDialogService dialogService, IContextWrapper context, long index, IStageManager stageManager, Guid id) : base(dialogService, context, index, stageManager, id)
        {
        }

        protected override bool CanShowExecutors()
        {
            return false;
        }

        protected override bool GetIsReadonly()
        {
            return true;
        }

        protected override bool CanAddExecutors()
        {
            return false;
        }
    }
}
