/*
 * Edits the workflow of an existing review task. The constructor starts an unawaited load of the
 * task's workflow, then fills auditors and tags. Once the workflow arrives, title, description,
 * attachment targets and stages are copied from it, and UpdateReviewTaskCommand becomes the submit
 * command. Stages come from the workflow's children through the shared TasksTypeFilter and are
 * kept ordered by Index, and the stage set cannot grow or shrink. The dialog is read-only when the
 * base reports it so or when the current person is not the task's initiator.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using VisualElements = Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    sealed class EditReviewWorkflowViewModel : WorkflowViewModelBase
    {
        private readonly IObject _source;
        private readonly TasksTypeFilter _filter;
        private IObject _workFlow;

        public EditReviewWorkflowViewModel(IViewModelContext viewModelContext, IObject source)
            : base(viewModelContext, source.Id)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _source = source;
            _filter = new TasksTypeFilter(_repository, _dialogService.UiThreadDispatcher);
            var sourceTask = source.ToTask();
            LoadWorkflowForTask(sourceTask);
            LoadAuditors(sourceTask);
            LoadTags(sourceTask);

            Invalidate();

            AddStageCommand = null;
            DeleteStageCommand = null;
        }

        protected override bool GetIsReadonly()
        {
            var isInitiator = _source.ToTask().IsTaskInitiator(_repository.CurrentPerson());
            return base.GetIsReadonly() || !isInitiator;
        }

        /// <summary>
        /// Runs unawaited from the constructor. When no workflow is found it returns early, so the
        /// submit command is never replaced with the update command.
        /// </summary>
        private async void LoadWorkflowForTask(ITask sourceTask)
        {
            _workFlow = await new TaskStageLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher).LoadWorkflow(sourceTask);

            if (_workFlow == null)
                return;

            TaskTitle = _workFlow.Source.GetTaskTitle();
            TaskDescription = _workFlow.Source.GetTaskDescription();

            // Only relations of type TaskAttachments are followed, and their target ids are what
            // the attachments manager loads.
            _attachmentsManager.LoadAttachments(_workFlow.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId));

            LoadStages(_workFlow);

            WorkFlowLoaded();
        }

        private void LoadStages(IObject workflow)
        {
            var loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            loader.Load(workflow.Children.Filter(_filter), stages =>
            {
                foreach (var stage in stages)
                {
                    var order = stage.Source.GetTaskStageOrder();
                    var stageViewModel = CreateStageViewModel(order, this, stage.Id);
                    stageViewModel.LoadExecutors(stage.Children.Filter(_filter));
                    InsertNewStage(stageViewModel);
                }
                // Cleared after all loaded stages are inserted, so filling the dialog is not
                // counted as an unsaved change.
                _isDataChanged = false;
            });
        }

        private void LoadAuditors(ITask sourceTask)
        {
            AuditorsViewModel.LoadExecutors(new[] { sourceTask.Id });
        }

        private void WorkFlowLoaded()
        {
            _isDataChanged = false;
            _submitCommand = new UpdateReviewTaskCommand(this, _workFlow, _dialogService, _context);
            NotifyOfPropertyChange(() => SubmitCommand);
        }

        private void InsertNewStage(StageViewModel newStage)
        {
            newStage.StageDeadlineChanged += OnStageDeadlineChanged;
            newStage.DisplayExecutorItems.CollectionChanged += OnExecutorsChanged;
            // Stages stay sorted by Index. An Index past the current count is appended; otherwise
            // the new stage goes before the first stage whose Index is not below it, e.g. indexes
            // 1,3 with new 2 gives position 1.
            if (newStage.Index > _stages.Count)
            {
                Stages.Insert(_stages.Count, newStage);
                return;
            }

            int index = 0;
            while (newStage.Index > _stages[index].Index)
                index++;

            Stages.Insert(index, newStage);
        }

        public override bool CanSaveAsTemplate => false;

        public override string Title => string.Format(LocalizationResources.AllLinkedTasksDialogCaption, base.Title);

        public override string SubmitCommandCaption => VisualElements.Properties.Resources.ModifyString;

        protected override StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            return new EditReviewStageViewModel(_dialogService, _context, order, stageManager, stageId);
        }
    }
}
