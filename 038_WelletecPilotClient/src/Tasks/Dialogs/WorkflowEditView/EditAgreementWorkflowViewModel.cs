/*
 * Builds the editing dialog for an existing agreement task's workflow. The constructor checks its
 * arguments, installs an agreement attachments manager and a submit command bound to the source
 * object, then starts asynchronous loads of the workflow, auditors and tags. When the workflow
 * arrives, its title, description, attachments and stages are filled in, with each stage placed by
 * its stage order. The submit command is then rebuilt against the loaded workflow object. Stages
 * cannot be added or deleted, roles are always read-only, and attachments lock once any executor
 * has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    internal class EditAgreementWorkflowViewModel : WorkflowViewModelBase
    {
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly TasksTypeFilter _filter;
        private readonly IObject _source;
        private IObject _workFlow;

        public EditAgreementWorkflowViewModel(IViewModelContext viewModelContext, IObject source, IMultiSelectManager multiSelectManager) : base(viewModelContext, source.Id)
        {
            if (multiSelectManager == null) 
                throw new ArgumentNullException(nameof(multiSelectManager));
            if (source == null) 
                throw new ArgumentNullException(nameof(source));

            _multiSelectManager = multiSelectManager;
            _filter = new TasksTypeFilter(_repository, _dialogService.UiThreadDispatcher);
            _source = source;

            var sourceTask = source.ToTask();

            // This first command targets the source object; WorkFlowLoaded replaces it once the
            // workflow object is available.
            _submitCommand = new UpdateAgreementTaskCommand(this, viewModelContext.DialogService, viewModelContext.Context, viewModelContext.Context.GetRepository(), source, multiSelectManager);

            // Unhooks this view model from any attachments manager already set before replacing
            // it, so events from the old manager stop reaching these handlers.
            if (_attachmentsManager != null)
            {
                _attachmentsManager.Attachments.CollectionChanged -= CollectionChanged;
                _attachmentsManager.ActualizeNeededChanged -= OnActualizeNeededChanged;
            }
            _attachmentsManager = new AgreementAttachmentsManager(viewModelContext, CanAddObjectsFunc, source.Id);
            _attachmentsManager.Attachments.CollectionChanged += CollectionChanged;
            _attachmentsManager.ActualizeNeededChanged += OnActualizeNeededChanged;

            // Evaluated on demand against the current Stages, so stages loaded later are still
            // taken into account.
            _attachmentsManager.HasCompletedTasks = () => Stages.Any(s => s.DisplayExecutorItems.Any(e => e.State == State.Completed));

            LoadWorkflowForTask(sourceTask);
            LoadAuditors(sourceTask);
            LoadTags(sourceTask);
            Invalidate();
        }

        private async Task<Tuple<bool, string>> CanAddObjectsFunc(IEnumerable<IObject> selectedObjects)
        {
            // Materializes the selection once, so both helper checks see the same list.
            var objects = selectedObjects as IList<IObject> ?? selectedObjects.ToList();
            var linkedResult = await AttachDocumentHelper.IsLinkedToAgreementTask(objects, _repository, _connectionListener);
            // Any object already linked to an agreement task rejects the whole selection;
            // otherwise the result depends on view-level access to the documents.
            if (linkedResult.IsAnyLinked)
                return new Tuple<bool, string>(false, LocalizationResources.AlreadyAttachedToAgreementTask);

            return AttachDocumentHelper.CanAttachDocuments(objects, _repository, AccessLevel.View);
        }

        #region Workflow loading

        private void LoadWorkflowForTask(ITask sourceTask)
        {
            var stageLoader = new TaskStageLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            stageLoader.LoadWorkflow(sourceTask, workflow =>
            {
                _workFlow = workflow;
                // With no workflow, _workFlow stays null, nothing else is loaded, and the submit
                // command keeps targeting the source object.
                if (workflow == null)
                    return;

                TaskTitle = workflow.Source.GetTaskTitle();
                TaskDescription = workflow.Source.GetTaskDescription();

                _attachmentsManager.LoadAttachments(
                    workflow.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId), null);

                LoadStages(workflow);
                WorkFlowLoaded();
            });
        }

        private void LoadAuditors(ITask sourceTask)
        {
            AuditorsViewModel.LoadExecutors(new[] {sourceTask.Id});
        }

        private void LoadStages(IObject workflow)
        {
            ObjectsLoader loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher, OperationPriority.Low);
            // Stages and their executors are loaded at low priority through the task-type filter.
            // After all stages are inserted, _isDataChanged is reset so that loading is not
            // counted as a user edit.
            loader.Load(workflow.Children.Filter(_filter), stages =>
            {
                foreach (var stage in stages)
                {
                    var order = stage.Source.GetTaskStageOrder();
                    StageViewModel stageViewModel = CreateStageViewModel(order, this, stage.Id);
                    stageViewModel.LoadExecutors(stage.Children.Filter(_filter));
                    InsertNewStage(stageViewModel);
                }
                _isDataChanged = false;
            }, null);
        }

        /// <summary>
        /// Subscribes to the stage's deadline and executor changes, then inserts it in ascending
        /// Index order. For example, with existing indices 1, 2, 4 and a new index of 3, the count
        /// is 3, so the scan runs. It stops at i = 2, where 3 &gt; 4 is false, placing the new
        /// stage before 4. An index above the count goes straight to the end.
        /// </summary>
        private void InsertNewStage(StageViewModel newStage)
        {
            newStage.StageDeadlineChanged += OnStageDeadlineChanged;
            newStage.DisplayExecutorItems.CollectionChanged += OnExecutorsChanged;
            if (_stages.Count == 0)
            {
                Stages.Insert(0, newStage);
                return;
            }
            if (newStage.Index > _stages.Count)
            {
                Stages.Insert(_stages.Count, newStage);
                return;
            }
            
            int i = 0;
            for ( ; newStage.Index > _stages[i].Index; i++) ;
            Stages.Insert(i, newStage);
        }
        #endregion

        #region WorkflowEditViewModelBase override

        protected override StageViewModel CreateNewStageViewModel(TaskKind? taskKind)
        {
            // New stages are numbered one past the current count, get a fresh id and are created
            // read-only.
            return new AgreementStageViewModel(_dialogService, _context, _stages.Count + 1, this, Guid.NewGuid(), true, _attachmentsManager);
        }

        protected override StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            // Loaded stages inherit read-only status from their stage manager.
            return new AgreementStageViewModel(_dialogService, _context, order, stageManager, stageId, stageManager.IsReadonly, _attachmentsManager);
        }

        private void WorkFlowLoaded()
        {
            _submitCommand = new UpdateAgreementTaskCommand(this, _viewModelContext.DialogService, _viewModelContext.Context, _repository, _workFlow, _multiSelectManager);
            // Raises a change notification so that bindings pick up the replaced command instance.
            NotifyOfPropertyChange(() => SubmitCommand);
        }
        
        protected override bool GetIsReadonly()
        {
            // Anyone other than the task's initiator gets a read-only view, whatever the base
            // class decides.
            var initiator = _source.ToTask().IsTaskInitiator(_repository.CurrentPerson());
            return base.GetIsReadonly() || !initiator;
        }

        protected override bool GetIsRoleReadonly()
        {
            return true;
        }

        #endregion

        #region IWorkflowEditViewModel

        public override string SubmitCommandCaption
        {
            get { return VisualElements.Properties.Resources.ModifyString; }
        }

        public override string Title
        {
            // Inserts the base title into the linked-tasks caption.
            get { return string.Format(LocalizationResources.AllLinkedTasksDialogCaption, base.Title);}
        }

        public override bool CanSaveAsTemplate
        {
            get { return false; }
        }

        #endregion

        protected override bool GetIsAttachmentsReadonly()
        {
            // Checks ExecutorItems here, while HasCompletedTasks checks DisplayExecutorItems. Any
            // completed executor, or a read-only view, locks the attachments.
            return Stages.Any(s => s.ExecutorItems.Any(e => e.State == State.Completed)) || GetIsReadonly();
        }

        public override bool CanAddStages => false;

        protected override bool CanDeleteStage(long? stage)
        {
            return false;
        }
    }
}
