/*
 * Base view model for a list of task nodes: it keeps them in an observable collection, exposes
 * them to views through a `CollectionViewSource`, and defines the selection as the nodes whose
 * `IsSelected` is true. Its commands act on that selection or open creation dialogs: new regular,
 * agreement or review tasks, new tasks from a template, copies, workflow edits, state changes,
 * stage revocation and discarding sent items. Each creation or edit path builds a matching
 * workflow view model and hands it to the context's dialog service as a standalone window. The
 * selection is recomputed on every read, so each command sees the selection as it is when it runs.
 * Subclasses can replace the creation methods and supply the item and version selection commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Transport;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using TaskTemplate = Welletec.Pilot.Client.Tasks.TaskTemplates.TaskTemplate;

namespace Welletec.Pilot.Client.Tasks
{
    [Obsolete]
    abstract class TasksListViewModelBase : PropertyChangedBase
    {
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IMultiSelectManager _multiSelectManager;
        /// <summary>
        /// Backing store for the list; callers fill it, and views bind only through
        /// `_tasksViewSource`.
        /// </summary>
        protected readonly WpfObservableRangeCollection<ITaskNodeViewModel> _tasks;
        protected readonly CollectionViewSource _tasksViewSource;

        protected readonly DelegateCommand _createNewTaskCommand;
        protected readonly DelegateCommand _createNewAgreementTaskCommand;
        protected readonly DelegateCommand _createNewReviewTaskCommand;
        protected readonly DelegateCommand _createCopyTaskCommand;
        protected readonly DelegateCommand<TaskTemplate> _newTaskFromTemplateCommand;
        protected readonly DelegateCommand _editWorkflowCommand;
        protected readonly DelegateCommand<State?> _setStateCommand;
        protected readonly DelegateCommand _discardCommand;
        protected readonly DelegateCommand _revokeAllCommand;

        protected TasksListViewModelBase(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
        {
            // Both arguments are checked before any use, because the next statements dereference
            // `viewModelContext` and every command closes over these values.
            if (viewModelContext == null)
            {
                throw new ArgumentNullException("viewModelContext");
            }

            if (multiSelectManager == null)
            {
                throw new ArgumentNullException("multiSelectManager");
            }

            _viewModelContext = viewModelContext;
            // The repository is fetched once here for the public property, while the command paths
            // below call `GetRepository()` again each time they run.
            Repository = viewModelContext.Context.GetRepository();
            _multiSelectManager = multiSelectManager;
            _tasks = new WpfObservableRangeCollection<ITaskNodeViewModel>();
            _tasksViewSource = new CollectionViewSource { Source = _tasks };

            #region Commands
            // The selection and repository are passed as lambdas, so they are resolved when the
            // discard runs. The `Cast` requires every selected node to implement
            // `ISynchronizationStateModel`.
            _discardCommand = new DiscardSentCommand(viewModelContext.DialogService,
                () => SelectedNodes.Cast<ISynchronizationStateModel>().ToList(), () => viewModelContext.Context.GetRepository())
            {
                Caption = LocalizationResources.MenuDiscardSent
            };

            _revokeAllCommand = new DelegateCommand(() => RevokeAllTasks(SelectedNodes, _viewModelContext))
            {
                Caption = LocalizationResources.CommandRevokedAllStageTaskCaption
            };

            _createNewTaskCommand = new DelegateCommand(
               () => CreatNewTask())
            {
                Caption = LocalizationResources.CommandCreateNewTaskCaption,
                Icon = Icons.Instance.TasksIcon
            };

            _createNewAgreementTaskCommand = new DelegateCommand(
               () => CreatNewAgreementTask())
            {
                Caption = LocalizationResources.CommandCreateNewAgreementTaskCaption,
                Icon = Icons.Instance.AgreementTaskIcon
            };

            _createNewReviewTaskCommand = new DelegateCommand(
               () => CreatNewReviewTask())
            {
                Caption = LocalizationResources.CommandCreateNewReviewTaskCaption,
                Icon = Icons.Instance.ReviewTaskIcon
            };

            // The template arrives as the command parameter; the view model that
            // `NewTaskFromTemplate` returns is not kept.
            _newTaskFromTemplateCommand = new DelegateCommand<TaskTemplate>(async t => await NewTaskFromTemplate(t, _viewModelContext, multiSelectManager));

            _createCopyTaskCommand = new DelegateCommand(CreateCopyTask) { Caption = LocalizationResources.CommandCreateCopyTaskCaption, Icon = Icons.Instance.CloneIcon };

            // `CanEditWorkflow` enables editing only when exactly one node is selected.
            _editWorkflowCommand = new DelegateCommand(EditWorkflow, CanEditWorkflow)
            {
                Caption = LocalizationResources.CommandAllLinkedTasksCaption
            };

            // The parameter is nullable so that a missing command parameter reaches `SetState` as
            // null, which makes it do nothing.
            _setStateCommand = new DelegateCommand<State?>(s => SetState(s, SelectedNodes, viewModelContext));
            #endregion
        }

        #region prorties

        public IProjectionsRepository Repository { get; private set; }

        public IViewModelContext ViewModelContext => _viewModelContext;

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public CollectionViewSource Tasks
        {
            get { return _tasksViewSource; }
        }

        public List<ITaskNodeViewModel> SelectedNodes
        {
            // Every read filters `_tasks` again and allocates a new list, so repeated reads in one
            // method each rescan the collection.
            get { return _tasks.Where(x => x.IsSelected).ToList(); }
        }

        #endregion prorties

        #region commands

        public ICommand CreateNewTaskCommand
        {
            get { return _createNewTaskCommand; }
        }

        public ICommand CreateNewAgreementTaskCommand
        {
            get { return _createNewAgreementTaskCommand; }
        }

        public ICommand CreateNewReviewTaskCommand
        {
            get { return _createNewReviewTaskCommand; }
        }

        public ICommand NewTaskFromTemplateCommand
        {
            get { return _newTaskFromTemplateCommand; }
        }

        public ICommand EditWorkflowCommand
        {
            get { return _editWorkflowCommand; }
        }

        public ICommand CreateCopyTaskCommand
        {
            get { return _createCopyTaskCommand; }
        }

        public ICommand SetStateCommand
        {
            get { return _setStateCommand; }
        }

        public ICommand RevokeAllCommand
        {
            get { return _revokeAllCommand; }
        }

        public ICommand DiscardCommand
        {
            get { return _discardCommand; }
        }

        /// <summary>
        /// Both selection commands are get-only and virtual; in this class they stay null unless a
        /// subclass overrides them.
        /// </summary>
        public virtual DelegateCommand<TaskNodeViewModel> SelectItemCommand { get; }
        public virtual DelegateCommand<TaskVersion> SelectVersionCommand { get; }

        #endregion commands

        #region Private

        /// <summary>
        /// Returns the view model it showed, so overrides can reach the dialog's state after the
        /// call.
        /// </summary>
        protected virtual NewWorkflowViewModel CreatNewTask()
        {
            var viewModel = new NewWorkflowViewModel(_viewModelContext);
            _viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.PureWindowDialogOptions);
            return viewModel;
        }

        protected virtual NewReviewWorkflowViewModel CreatNewReviewTask()
        {
            var viewModel = new NewReviewWorkflowViewModel(_viewModelContext);
            _viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.PureWindowDialogOptions);
            return viewModel;
        }

        protected virtual Task<NewAgreementWorkflowViewModel> CreatNewAgreementTask()
        {
            var viewModel = new NewAgreementWorkflowViewModel(_viewModelContext, _multiSelectManager);
            _viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.PureWindowDialogOptions);
            // The dialog is built and shown synchronously; `Task.FromResult` only wraps the view
            // model to fit the `Task`-returning signature.
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Runs only when exactly one node is selected and that node is a `TaskNodeViewModel`;
        /// otherwise the `as` cast gives null and the method returns without showing anything.
        /// </summary>
        private async void CreateCopyTask()
        {
            var selectedTask = SelectedNodes.Count == 1
                ? SelectedNodes.FirstOrDefault() as TaskNodeViewModel
                : null;
            if (selectedTask == null)
            {
                return;
            }

            WorkflowViewModelBase viewModel;

            switch (selectedTask.Kind)
            {
                case TaskKind.Task:
                    viewModel = new CopyWorkflowViewModel(_viewModelContext, selectedTask.StorageItem);
                    break;
                case TaskKind.Agreement:
                    // For an agreement, the original initiator attachments are loaded first and
                    // checked with `CanAttachToAgreementTask`; if the check fails, no copy dialog
                    // opens.
                    if (!await ObjectsViewModel.CanAttachToAgreementTask(await AttachDocumentHelper.LoadTaskAttachments(selectedTask.StorageItem.ToTask().InitiatorAttachments.ToList(), _viewModelContext.Context.GetRepository(), _viewModelContext.ConnectionListener), _viewModelContext))
                    {
                        return;
                    }
                    viewModel = new CopyAgreementWorkflowViewModel(_viewModelContext, selectedTask.StorageItem, _multiSelectManager);
                    break;
                case TaskKind.Review:
                    viewModel = new CopyReviewWorkflowViewModel(_viewModelContext, selectedTask.StorageItem);
                    break;
                default:
                    // A kind outside these three throws instead of opening a dialog.
                    throw new ArgumentOutOfRangeException("Kind", selectedTask.Kind, null);
            }

            _viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.PureWindowDialogOptions);
        }

        private void EditWorkflow()
        {
            // Takes the first selected node; the command's can-execute check limits the selection
            // to one node.
            var selectedTask = SelectedNodes.FirstOrDefault();
            if (selectedTask == null)
                return;

            WorkflowViewModelBase viewModel;

            // The kind is read from the stored task, not from the node view model; regular and
            // agreement tasks share `EditWorkflowViewModel`, and only review tasks get their own
            // editor.
            var kind = selectedTask.StorageItem.ToTask().Kind;

            switch (kind)
            {
                case TaskKind.Task:
                    viewModel = new EditWorkflowViewModel(_viewModelContext, selectedTask.StorageItem, _multiSelectManager);
                    break;
                case TaskKind.Agreement:
                    viewModel = new EditWorkflowViewModel(_viewModelContext, selectedTask.StorageItem, _multiSelectManager);
                    break;
                case TaskKind.Review:
                    viewModel = new EditReviewWorkflowViewModel(_viewModelContext, selectedTask.StorageItem);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("kind", kind, null);
            }

            _viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.PureWindowDialogOptions);
        }

        private bool CanEditWorkflow()
        {
            return SelectedNodes.Count == 1;
        }

        /// <summary>
        /// For each selected task, the loader fetches all of its stage tasks and passes them to the
        /// callback. Each child that reports `CanRevoke` is set to `Revoked` and applied with its
        /// own modifier, so every revocation is applied on its own; children that cannot be revoked
        /// are skipped.
        /// </summary>
        private static void RevokeAllTasks(List<ITaskNodeViewModel> selectedTasks, IViewModelContext viewModelContext)
        {
            var repository = viewModelContext.Context.GetRepository();
            var taskStagesLoader = new TaskStageLoader(repository, viewModelContext.ConnectionListener, viewModelContext.DialogService.UiThreadDispatcher);
            foreach (var selectedTask in selectedTasks)
            {
                taskStagesLoader.LoadAllStageTasks(selectedTask.StorageItem.ToTask(), children =>
                {
                    foreach (var child in children)
                    {
                        TaskModifier taskModifier = repository.NewTaskModifier();
                        if (child.CanRevoke())
                        {
                            taskModifier.Edit(child.Id).SetState(State.Revoked);
                            taskModifier.Apply();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Agreement templates first load their attachments by id and pass them through the same
        /// attachment check as copying; on failure the method returns null and no dialog opens.
        /// Kinds other than the three handled fall through to `NotSupportedException`.
        /// </summary>
        protected virtual async Task<WorkflowViewModelBase> NewTaskFromTemplate(TaskTemplate template, IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
        {
            switch (template.Workflow.Kind)
            {
                case WorkflowKind.Agreement:
                    if (!await ObjectsViewModel.CanAttachToAgreementTask(await AttachDocumentHelper.LoadTaskAttachments(template.Workflow.Attachments.Select(x => x.Id).ToList(), _viewModelContext.Context.GetRepository(), _viewModelContext.ConnectionListener), _viewModelContext))
                        return null;
                    var viewModelAgreement = new NewAgreementWorkflowViewModel(viewModelContext, multiSelectManager);
                    viewModelAgreement.Fill(template.Workflow);
                    viewModelContext.DialogService.ShowStandaloneDialog(viewModelAgreement, DialogOptions.PureWindowDialogOptions);
                    return viewModelAgreement;
                case WorkflowKind.Regular:
                    var viewModel = new NewWorkflowViewModel(viewModelContext);
                    viewModel.Fill(template.Workflow);
                    viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.PureWindowDialogOptions);
                    return viewModel;
                case WorkflowKind.Review:
                    var viewModelReview = new NewReviewWorkflowViewModel(viewModelContext);
                    viewModelReview.Fill(template.Workflow);
                    viewModelContext.DialogService.ShowStandaloneDialog(viewModelReview, DialogOptions.PureWindowDialogOptions);
                    return viewModelReview;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Applies one target state to each selected task in order; an empty selection changes
        /// nothing.
        /// </summary>
        private static void SetState(State? state, List<ITaskNodeViewModel> selectedTasks, IViewModelContext viewModelContext)
        {
            var taskReturningHandler = new TaskReturningHandler(viewModelContext.Context.GetRepository(), viewModelContext.DialogService);
            foreach (var selectedTask in selectedTasks)
            {
                // A fresh modifier is created for each task, so each task's change is applied on
                // its own.
                var modifier = viewModelContext.Context.GetRepository().NewTaskModifier();

                var task = selectedTask.StorageItem.ToTask();
                // A null or `None` state leaves the method on the first pass, before any task is
                // modified.
                if (state == null || state == State.None)
                    return;

                // `InProgress` is routed through `TaskReturningHandler` instead of a direct state
                // set. If `UpdateTask` returns false, the whole loop stops. For example, with
                // three tasks selected and a failure on the second, the first stays updated and
                // the third is never touched.
                if (state == State.InProgress)
                {
                    if (!taskReturningHandler.UpdateTask(task, modifier))
                        return;
                    continue;
                }

                // Any other state is written directly with `Edit(...).SetState(...)` and committed
                // right away by `Apply`.
                modifier.Edit(task.Id).SetState(state.Value);
                modifier.Apply();
            }
        }
        #endregion private
    }
}
