/*
 * Builds a review task dialog prefilled from an existing object. The source is converted to a
 * task, and its tags and details fill one review stage. NewReviewTaskCommand is the submit action,
 * and the stage add and delete commands are cleared once that stage exists.
 */
using System;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    class CopyReviewWorkflowViewModel : CopyWorkflowViewModelBase
    {
        public CopyReviewWorkflowViewModel(IViewModelContext viewModelContext, IObject source)
            : base(viewModelContext, source.Id)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _submitCommand = new NewReviewTaskCommand(this, viewModelContext.DialogService, _context);

            // If the base created an attachments manager, CollectionChanged is detached from its
            // collection, so attachment edits no longer reach that handler.
            if (_attachmentsManager != null)
                _attachmentsManager.Attachments.CollectionChanged -= CollectionChanged;

            var sourceTask = source.ToTask();
            LoadTags(sourceTask);

            Invalidate();
            AddStage(TaskKind.Review);
            SetTaskDetails(sourceTask);

            AddStageCommand = null;
            DeleteStageCommand = null;
        }

        public override string SubmitCommandCaption => LocalizationResources.GiveTaskButtonCaption;

        public override string Title => string.Format(LocalizationResources.NewReviewTaskDialogCaption, base.Title);

        protected override StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            return new ReviewStageViewModel(_dialogService, _context, order, stageManager, stageId);
        }

        /// <summary>
        /// Each new stage takes an order one past the current count, e.g. with no stages the review
        /// stage gets order 1.
        /// </summary>
        protected override StageViewModel CreateNewStageViewModel(TaskKind? taskKind)
        {
            return new ReviewStageViewModel(_dialogService, _context, _stages.Count + 1, this, Guid.NewGuid());
        }
    }
}
