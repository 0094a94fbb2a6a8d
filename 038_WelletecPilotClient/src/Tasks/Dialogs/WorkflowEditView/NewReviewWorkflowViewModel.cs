/*
 * Builds an empty review task dialog. The constructor sets NewReviewTaskCommand as the submit
 * action, adds one review stage and then clears the stage add and delete commands, so the dialog
 * keeps that single stage. Both stage factories create ReviewStageViewModel, and new stages take a
 * fresh Guid and an order one past the current stage count.
 */
using System;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    sealed class NewReviewWorkflowViewModel : WorkflowViewModelBase
    {
        public NewReviewWorkflowViewModel(IViewModelContext viewModelContext)
            : base(viewModelContext, Guid.Empty)
        {
            _submitCommand = new NewReviewTaskCommand(this, viewModelContext.DialogService, _viewModelContext.Context);

            AddStage(TaskKind.Review);
            AddStageCommand = null;
            DeleteStageCommand = null;
        }

        public override string SubmitCommandCaption => LocalizationResources.GiveTaskButtonCaption;

        public override string Title => string.Format(LocalizationResources.NewReviewTaskDialogCaption, base.Title);

        protected override StageViewModel CreateNewStageViewModel(TaskKind? taskKind)
        {
            return new ReviewStageViewModel(_dialogService, _context, _stages.Count + 1, this, Guid.NewGuid());
        }

        protected override StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            return new ReviewStageViewModel(_dialogService, _context, order, stageManager, stageId);
        }
    }
}
