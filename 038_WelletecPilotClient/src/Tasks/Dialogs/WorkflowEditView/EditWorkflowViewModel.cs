/*
 * Edits an existing workflow whose stages may be regular, agreement or review. The constructor
 * detaches the base attachment handlers and starts an unawaited load. The workflow supplies title
 * and description, and its filtered children become stages. Each stage's executor tasks are loaded
 * in turn and decide which stage view model is built, and stages are inserted in Index order. Only
 * after all stages are in does WorkFlowLoaded pick the workflow kind, which chooses both the
 * attachments manager and the submit command, loads attachments and reattaches handlers. Stages
 * cannot be added or deleted, roles are always read-only, and editing needs the current person to
 * be the task's initiator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    class EditWorkflowViewModel : WorkflowViewModelBase
    {
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly TasksTypeFilter _filter;
        private readonly IObject _source;
        private IObject _workFlow;

        public EditWorkflowViewModel(IViewModelContext viewModelContext, IObject source, IMultiSelectManager multiSelectManager)
            : base(viewModelContext, source.Id)
        {
            if (multiSelectManager == null)
                throw new ArgumentNullException(nameof(multiSelectManager));
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _multiSelectManager = multiSelectManager;

            _filter = new TasksTypeFilter(_repository, _dialogService.UiThreadDispatcher);

            _source = source;
            var sourceTask = source.ToTask();

            // These handlers come off the base manager because WorkFlowLoaded replaces the manager
            // and subscribes the new one.
            if (_attachmentsManager != null)
            {
                _attachmentsManager.Attachments.CollectionChanged -= CollectionChanged;
                _attachmentsManager.ActualizeNeededChanged -= OnActualizeNeededChanged;
            }

            LoadWorkflowForTask(sourceTask);
            LoadAuditors(sourceTask);
            LoadTags(sourceTask);

            Invalidate();
        }

        /// <summary>
        /// Guard handed to the agreement attachments manager. Objects already linked to an
        /// agreement task are refused with a message; otherwise CanAttachDocuments decides, given
        /// the combined Edit | Agreement access level.
        /// </summary>
        private async Task<Tuple<bool, string>> CanAddObjectsFunc(IEnumerable<IObject> selectedObjects)
        {
            // Materialised once, so the same list goes to both checks without enumerating the
            // input twice.
            var objects = selectedObjects as IList<IObject> ?? selectedObjects.ToList();
            var linkResult = await AttachDocumentHelper.IsLinkedToAgreementTask(objects, _repository, _connectionListener);
            if (linkResult.IsAnyLinked)
                return new Tuple<bool, string>(false, LocalizationResources.AlreadyAttachedToAgreementTask);

            return AttachDocumentHelper.CanAttachDocuments(objects, _repository, AccessLevel.Edit | AccessLevel.Agreement);
        }

        private async void LoadWorkflowForTask(ITask sourceTask)
        {
            _workFlow = await new TaskStageLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher).LoadWorkflow(sourceTask);

            if (_workFlow == null)
                return;

            TaskTitle = _workFlow.Source.GetTaskTitle();
            TaskDescription = _workFlow.Source.GetTaskDescription();

            // Awaited so that every stage is in Stages before WorkFlowLoaded reads them to pick
            // the workflow kind.
            await LoadStages(_workFlow);

            WorkFlowLoaded();
        }

        private void LoadAuditors(ITask sourceTask)
        {
            AuditorsViewModel.LoadExecutors(new[] { sourceTask.Id });
        }

        private async Task LoadStages(IObject workflow)
        {
            var stageLoader = new TaskStageLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);

            var stages = await stageLoader.LoadStages(workflow.Children.Filter(_filter));

            foreach (var stage in stages)
            {
                // Executors are loaded before the stage view model is built, because their task
                // kinds choose which view model type to create.
                var executors = (await LoadExecutors(stage.Children.Filter(_filter))).ToList();

                var taskKind = GetStageKind(executors);

                var order = stage.Source.GetTaskStageOrder();
                var stageViewModel = CreateStage(order, this, stage.Id, taskKind);
                stageViewModel.LoadExecutors(executors);

                InsertNewStage(stageViewModel);
            }
        }

        /// <summary>
        /// A stage counts as Agreement or Review only if every executor task has that kind; any mix
        /// falls back to Regular. An empty stage satisfies All and is reported as Agreement.
        /// </summary>
        private TaskKind GetStageKind(IEnumerable<IObject> tasks)
        {
            var allTasks = tasks.ToList();

            if (allTasks.All(o => o.ToTask().Kind == TaskKind.Agreement))
                return TaskKind.Agreement;
            if (allTasks.All(o => o.ToTask().Kind == TaskKind.Review))
                return TaskKind.Review;

            return TaskKind.Regular;
        }

        private async Task<IEnumerable<IObject>> LoadExecutors(IEnumerable<Guid> executorTaskIds)
        {
            var loader = new AsyncObjectLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            return await loader.LoadAsync(executorTaskIds);
        }

        /// <summary>
        /// Any agreement stage makes the whole workflow Agreement. Otherwise it is Review only if
        /// every stage is Review, else Regular. E.g. Review+Agreement gives Agreement,
        /// Review+Regular gives Regular, and no stages gives Review because All holds on an empty
        /// list.
        /// </summary>
        private TaskKind GetWorkflowKind()
        {
            if (Stages.Any(s => s.GetStageKind() == TaskKind.Agreement))
                return TaskKind.Agreement;
            if (Stages.All(s => s.GetStageKind() == TaskKind.Review))
                return TaskKind.Review;

            return TaskKind.Regular;
        }

        private void InsertNewStage(StageViewModel newStage)
        {
            newStage.StageDeadlineChanged += OnStageDeadlineChanged;
            newStage.DisplayExecutorItems.CollectionChanged += OnExecutorsChanged;

            int index = 0;
            // Finds the first stage whose Index is not below the new one, so an equal Index goes
            // ahead of the existing stage. E.g. indexes 1,3 with new 4 gives position 2, the end.
            while (index < _stages.Count && _stages[index].Index < newStage.Index)
                index++;

            Stages.Insert(index, newStage);
        }

        /// <summary>
        /// Stages come only from the loaded workflow, so this path throws; CanAddStages is false to
        /// match.
        /// </summary>
        protected override StageViewModel CreateNewStageViewModel(TaskKind? taskKind)
        {
            throw new NotSupportedException();
        }

        private StageViewModel CreateStage(long order, IStageManager stageManager, Guid stageId, TaskKind kind)
        {
            switch (kind)
            {
                case TaskKind.Regular:
                    return new EditStageViewModel(_dialogService, _context, order, stageManager, stageId);
                case TaskKind.Agreement:
                    // Only agreement stages receive the read-only flag and the attachments manager
                    // current at the time the stage is built.
                    return new AgreementStageViewModel(_dialogService, _context, order, stageManager, stageId, stageManager.IsReadonly, _attachmentsManager);
                case TaskKind.Review:
                    return new EditReviewStageViewModel(_dialogService, _context, order, stageManager, stageId);
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
            }
        }

        /// <summary>
        /// Runs after the stages are loaded. An agreement workflow gets
        /// AgreementAttachmentsManager, guarded by CanAddObjectsFunc, and UpdateMixedTaskCommand;
        /// any other kind gets plain AttachmentsManager and UpdateTaskCommand.
        /// </summary>
        private async void WorkFlowLoaded()
        {
            var workflowKind = GetWorkflowKind();
            if (workflowKind == TaskKind.Agreement)
            {
                _attachmentsManager = new AgreementAttachmentsManager(_viewModelContext, CanAddObjectsFunc, _source.Id);
                _submitCommand = new UpdateMixedTaskCommand(this, _workFlow, _viewModelContext.DialogService, _viewModelContext.Context, _multiSelectManager);
            }
            else
            {
                _attachmentsManager = new AttachmentsManager(_viewModelContext, _source.Id);
                _submitCommand = new Commands.UpdateTaskCommand(this, _workFlow, _dialogService, _context);
            }

            // Attachments are loaded before CollectionChanged is attached, so the initial load
            // does not reach that handler.
            await _attachmentsManager.LoadAttachmentsAsync(_workFlow.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId));

            _attachmentsManager.Attachments.CollectionChanged += CollectionChanged;
            _attachmentsManager.ActualizeNeededChanged += OnActualizeNeededChanged;
            // True when some stage has every executor item in Completed; a stage with no
            // executor items also counts.
            _attachmentsManager.HasCompletedTasks = () => Stages.Any(s => s.DisplayExecutorItems.OfType<ExecutorItem>().All(e => e.State == State.Completed));

            // The dirty flag is cleared first. Then the new command re-evaluates CanExecute, and
            // the view is told that SubmitCommand and AttachmentsManager now refer to new objects.
            _isDataChanged = false;
            _submitCommand.RaiseCanExecuteChanged();
            NotifyOfPropertyChange(() => SubmitCommand);
            NotifyOfPropertyChange(() => AttachmentsManager);
        }

        /// <summary>
        /// Read-only when the base says so or when the current person is not the task's initiator;
        /// GetIsAttachmentsReadonly also uses this result.
        /// </summary>
        protected override bool GetIsReadonly()
        {
            var isInitiator = _source.ToTask().IsTaskInitiator(_repository.CurrentPerson());
            return base.GetIsReadonly() || !isInitiator;
        }

        protected override bool GetIsRoleReadonly()
        {
            return true;
        }

        public override string SubmitCommandCaption => Welletec.Pilot.VisualElements.Properties.Resources.ModifyString;

        public override string Title => string.Format(LocalizationResources.AllLinkedTasksDialogCaption, base.Title);

        public override bool CanSaveAsTemplate => false;

        /// <summary>
        /// Stricter than HasCompletedTasks: one completed executor in any stage is enough here,
        /// where that check needs a whole stage completed.
        /// </summary>
        protected override bool GetIsAttachmentsReadonly()
        {
            // Once any executor has Completed, attachments are frozen.
            return Stages.Any(s => s.ExecutorItems.Any(e => e.State == State.Completed)) || GetIsReadonly();
        }

        public override bool CanAddStages => false;

        /// <summary>
        /// No stage can be deleted, whatever stage number is passed, null included.
        /// </summary>
        protected override bool CanDeleteStage(long? stage)
        {
            return false;
        }
    }
}
