/*
 * View model for the details pane of one or more tasks shown together. The constructor reads the
 * repository and subscribes as a listener for the task ids. It builds the auditors and messages
 * view models and the commands, then fills the fields through UpdateDetails. UpdateDetails
 * rebuilds the title, description, initiator, executor, attachments and auditors from the current
 * task list, showing a shared "data does not match" text wherever the tasks differ. Repository
 * notifications swap in fresh task objects and refresh again. Edits pass from GoToEditMode through
 * SaveChanges/Save or Cancel, and Dispose must run to end the repository subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Lucene.Net.Util;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Several tasks can be shown at once, and each displayed field either shows the common value
    /// of the tasks or a mismatch placeholder.
    /// </summary>
    [Obsolete]
    internal class TaskDetailsViewModel : PropertyChangedBase, IObjectsListener, IDisposable
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Mutable snapshot of the shown tasks; Notify replaces entries by removing and appending,
        /// so the order can shift and First() may become a different task after an update.
        /// </summary>
        private readonly IList<ITask> _tasks;
        private readonly LocalStorage.IConnectionListener _connectionListener;
        private readonly IPilotStorage _pilotStorage;
        private IAttachmentsManager _sourceAttachmentsManager;
        private readonly TaskMessagesViewModel _taskMessagesViewModel;
        private readonly AuditorsViewModel _auditorsViewModel;
        private readonly IViewModelContext _viewModelContext;
        private readonly bool _isReadonly;

        private readonly DelegateCommand _goToEditModeCommand;
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _saveDeatilsCommand;
        private readonly DelegateCommand _cancelCommand;
        private StringEditItem _title;
        private StringEditItem _description;
        private PersonEditItem _executor;
        private PersonEditItem _initiator;
        private bool _isEditMode;
        private readonly INPerson _curUser;


        /// <summary>
        /// Backing field for IsAuditorsSame, which UpdateAuditorsField resets on every refresh.
        /// </summary>
        private bool _isAuditorsSame;

        protected AttachmentsManager _attachmentsManager;
        /// <summary>
        /// Read once in the constructor and reused by IsBossOfOrgUnit; it is not refreshed on
        /// notifications.
        /// </summary>
        private IReadOnlyDictionary<int, INOrganisationUnit> _orgUnits;
        public TaskDetailsViewModel(IViewModelContext viewModelContext, IEnumerable<ITask> tasks, bool isReadonly)
        {
            if (viewModelContext == null)
            {
                throw new ArgumentNullException(nameof(viewModelContext));
            }
            if (tasks == null) throw new ArgumentNullException(nameof(tasks));
            // An empty sequence is rejected here because the rest of the class relies on
            // _tasks.First().
            if (!tasks.Any()) throw new ArgumentNullException("tasks.Count");
            _dialogService = viewModelContext.DialogService;
            _context = viewModelContext.Context;
            _repository = _context.GetRepository();
            _tasks = tasks.ToList();
            _connectionListener = viewModelContext.ConnectionListener;
            _pilotStorage = viewModelContext.PilotStorage;
            _viewModelContext = viewModelContext;

            _isReadonly = isReadonly;
            _orgUnits = _repository.GetOrganisationUnits();
            // Registers this instance for changes to the shown tasks; Dispose unsubscribes the
            // same ids, which Notify never changes.
            _repository.Subscribe(_tasks.Select(t => t.Id), this);

            _curUser = _repository.CurrentPerson();

            _auditorsViewModel = new AuditorsViewModel(_dialogService, _context, new NullStageManager());
            // The list is cleared and loaded before the handler is attached, so the initial load
            // does not call UpdateAuditorsField; later changes do.
            _auditorsViewModel.DisplayExecutorItems.Clear();
            _auditorsViewModel.LoadExecutors(_tasks.Select(x => x.Id));
            _auditorsViewModel.DisplayExecutorItems.CollectionChanged += (sender, args) => UpdateAuditorsField();

            // Messages are shown only for the first task, even when several are selected.
            _taskMessagesViewModel = new TaskMessagesViewModel(_tasks.First(), viewModelContext);

            _goToEditModeCommand = new DelegateCommand(GoToEditMode, CanGoToEditMode);
            _cancelCommand = new DelegateCommand(Cancel);
            _saveCommand = new DelegateCommand(Save, CanSave);
            _saveDeatilsCommand = new DelegateCommand(SaveChanges);
            // Runs before the Show* commands are assigned, which is why Invalidate uses a
            // null-conditional call on ShowExecutorsListCommand.
            UpdateDetails();
            ShowExecutorsListCommand = new TaskDetails.ShowExecutorCommand(this, viewModelContext.DialogService, _context);
            ShowAuditorsListCommand = new TaskDetails.ShowDetailsAuditorListCommand(this, _dialogService, _context);
        }


        public IList<ITask> Tasks => _tasks;

        public IContextThreadDispatcher Dispatcher => _dialogService.UiThreadDispatcher;

        public StringEditItem Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public StringEditItem Description
        {
            get => _description;
            set
            {
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public PersonEditItem Initiator
        {
            get => _initiator;
            set
            {
                _initiator = value;
                NotifyOfPropertyChange(nameof(Initiator));
            }
        }

        public PersonEditItem Executor
        {
            get => _executor;
            set
            {
                _executor = value;
                NotifyOfPropertyChange(nameof(Executor));
            }
        }
        public IAttachmentsManager SourceAttachmentsManager
        {
            get => _sourceAttachmentsManager;
            set
            {
                _sourceAttachmentsManager = value;
                NotifyOfPropertyChange(nameof(SourceAttachmentsManager));
            }
        }

        public TaskMessagesViewModel TaskMessagesViewModel => _taskMessagesViewModel;

        public AuditorsViewModel AuditorsViewModel => _auditorsViewModel;

        /// <summary>
        /// Selecting more than one task always makes the view read-only, whatever was passed in.
        /// </summary>
        public bool IsReadonly => _isReadonly || _tasks.Count() > 1;

        public bool IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                _isEditMode = value;
                NotifyOfPropertyChange(nameof(IsEditMode));
            }
        }

        public bool IsTaskInitiator => _tasks.All(t => t.IsTaskInitiator(_curUser));

        public bool IsBossOfOrgUnit => _tasks.All(t => t.IsBossOfOrgUnitExecutor(_curUser, _orgUnits));

        public bool IsExecutorEditable
        {
            get
            {
                bool hasAgreementType = Tasks.All(t => t.Kind == TaskKind.Agreement);
                // True when the user initiated every task, the executor command can run and not
                // all tasks are agreements, or when the user is boss of the executor's unit for
                // all tasks and none is Completed; e.g. a boss viewing two open tasks gets true
                // even without initiator rights.
                if ((IsTaskInitiator && ShowExecutorsListCommand.CanExecute(null) && !hasAgreementType) || (IsBossOfOrgUnit && Tasks.All(t => t.State != State.Completed)))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsAuditorsEditable => IsTaskInitiator && ShowAuditorsListCommand.CanExecute(null);

        public ICommand GoToEditModeCommand => _goToEditModeCommand;

        public ICommand SaveCommand => _saveCommand;

        public ICommand CancelCommand => _cancelCommand;

        public ICommand SaveDeatilsCommand => _saveDeatilsCommand;

        public IRaiseCanExecuteChangedCommand ShowExecutorsListCommand { get; internal set; }

        public IRaiseCanExecuteChangedCommand ShowAuditorsListCommand { get; private set; }

        public bool IsAuditorsSame
        {
            get => _isAuditorsSame;
            set
            {
                _isAuditorsSame = value;
                NotifyOfPropertyChange(nameof(IsAuditorsSame));
            }
        }




        /// <summary>
        /// Leaves edit mode first in every path, then asks before writing; if nothing valid is
        /// dirty it leaves edit mode without asking.
        /// </summary>
        public void SaveChanges()
        {
            if (!IsEditMode) return;  // save only when IsEditMode is true


            if (!CanSave())
            {
                IsEditMode = false;
                return;
            }


            IsEditMode = false;
            var captionmessage = LocalizationResources.SavingChangesDialogCaption;
            var questionmessage = LocalizationResources.SaveTaskChangesDialogQuestion;
            // The dialog returns a nullable bool, so a closed dialog (null) is treated like a
            // refusal, and the fields are rebuilt from the tasks, dropping the edits.
            if (_dialogService.ShowActionConfirmationDialog(captionmessage, questionmessage) == true)
            {
                Save();
            }
            else
            {
                UpdateDetails();
            }
        }

        #region IObjectsListener
        /// <summary>
        /// Ids that are not among the shown tasks, or objects that no longer read as tasks, are
        /// skipped and keep their old snapshot; the details are refreshed even when nothing
        /// matched.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var tasksIds = _tasks.Select(t => t.Id).ToList();
            foreach (var id in ids)
            {
                if (!tasksIds.Contains(id)) continue;

                if (!_repository.GetObject(id).IsTask()) continue;
                var oldTask = _tasks.First(t => t.Id == id);
                // Removal followed by Add moves the refreshed task to the end of the list.
                _tasks.Remove(oldTask);
                _tasks.Add(_repository.GetObject(id).ToTask());
            }

            UpdateDetails();
        }

        #endregion

        #region Base
        public void SetIsActive(bool isActive)
        {
            _taskMessagesViewModel.SetIsActive(isActive);
        }

        #endregion

        private void GoToEditMode()
        {
            SwitchEditMode(isEdit: true);
        }

        private bool CanGoToEditMode()
        {
            return IsTaskInitiator && !_isReadonly;
        }


        /// <summary>
        /// Builds one modifier for all tasks and applies it once. A task is skipped when the dirty
        /// title already equals its title or the dirty description already equals its description.
        /// </summary>
        private void Save()
        {
            var taskModifier = _repository.NewTaskModifier();
            var hasChanges = false;
            foreach (var task in _tasks)
            {
                bool modify = true;
                if (_title.IsDirty && task.Title == _title.Value) modify = false;
                if (modify && (_description.IsDirty && task.Description == _description.Value)) modify = false;
                if (modify && CanSave())
                {
                    var title = task.Title;
                    // A field that was not edited keeps each task's own value, so the mismatch
                    // placeholder is never written back unless the user edited it.
                    if (_title.IsDirty) title = _title.Value;
                    var description = task.Description;
                    if (_description.IsDirty) description = _description.Value;
                    taskModifier.Edit(task.Id)
                        .SetTitle(title)
                        .SetDescription(description);

                    hasChanges = true;
                }
            }

            // Apply is called only when at least one edit was queued; edit mode is left either
            // way.
            if (hasChanges) taskModifier.Apply();
            SwitchEditMode(isEdit: false);

        }

        /// <summary>
        /// Requires at least one non-empty field and at least one dirty field; e.g. clearing the
        /// title while the description is empty gives false, as does opening edit mode without
        /// typing.
        /// </summary>
        internal bool CanSave()
        {
            bool fieldsCorrect = !string.IsNullOrEmpty(_description.Value) || !string.IsNullOrEmpty(_title.Value);
            bool isDirty = _title.IsDirty || _description.IsDirty;
            return fieldsCorrect && isDirty;
        }


        private void Cancel()
        {
            SwitchEditMode(isEdit: false);
            UpdateDetails();
        }

        /// <summary>
        /// Passed to every StringEditItem, so each edit re-evaluates the save and executor-list
        /// commands.
        /// </summary>
        private void Invalidate()
        {
            ShowExecutorsListCommand?.RaiseCanExecuteChanged();
            _saveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Users who did not initiate every task cannot change mode; entering edit mode refreshes
        /// command states first so Save reflects the new fields.
        /// </summary>
        private void SwitchEditMode(bool isEdit)
        {
            if (!IsTaskInitiator) return;
            if (isEdit)
                Invalidate();

            IsEditMode = isEdit;
        }

        /// <summary>
        /// Replaces all edit items with new ones, so any unsaved edits are lost.
        /// </summary>
        private void UpdateDetails()
        {
            Initiator = UpdateInitiatorField();
            var task = _tasks.First();
            var value = task.Title;
            Title = UpdateField(value, _tasks.All(t => t.Title == value));

            value = task.Description;
            Description = UpdateField(value, _tasks.All(t => t.Description == value));

            value = task.GetExecutorDisplayName(_repository);
            var isAgreementTask = task.Kind == TaskKind.Agreement;
            // For an agreement first task, every task must also be an agreement with the same
            // executor name; for a non-agreement first task, every task only has to be a
            // non-agreement, and names are not compared.
            Executor = UpdateExecutorField(value, task.GetExecutorPosition(), task.DeadlineDate, task.ExecutorRole, _tasks.All(t => (t.GetExecutorDisplayName(_repository) == value && t.Kind == TaskKind.Agreement) && isAgreementTask || !isAgreementTask && t.Kind != TaskKind.Agreement));

            // A new manager is created on each refresh; the async check below updates only the
            // instance passed to it.
            var attachmentsManager = new InitiatorAttachmentsManager(_tasks.ToArray(), _viewModelContext, IsReadonly, task.Id);

            // Starts locked until UnlockActualizingAttachmentsIfNoCompletedStages proves no stage
            // task is completed.
            attachmentsManager.HasCompletedTasks = () => true;

            UnlockActualizingAttachmentsIfNoCompletedStages(task, attachmentsManager);
            SourceAttachmentsManager = attachmentsManager;

            UpdateAuditorsField();


            // With a single task the auditor list is reloaded, which fires CollectionChanged and
            // calls UpdateAuditorsField a second time.
            if (_tasks.Count == 1)
            {
                _auditorsViewModel.DisplayExecutorItems.Clear();
                _auditorsViewModel.LoadExecutors(_tasks.Select(x => x.Id));
            }
        }

        /// <summary>
        /// Runs without blocking the caller: the manager starts with HasCompletedTasks returning
        /// true and only switches to false once every stage's child tasks are loaded and none is
        /// Completed or OnValidation. Any completed child ends the scan early, leaving it locked.
        /// </summary>
        private async void UnlockActualizingAttachmentsIfNoCompletedStages(ITask sourceTask, AttachmentsManager attachmentsManager)
        {
            TaskStageLoader taskStageLoader = new TaskStageLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            var mainWorkflow = await taskStageLoader.LoadWorkflow(sourceTask);
            // Without a workflow the manager stays in its locked state.
            if (mainWorkflow == null)
                return;

            var taskTypeFilter = new TasksTypeFilter(_repository, _dialogService.UiThreadDispatcher);
            var loadResult = await new TaskStageLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher)
                .LoadStages(mainWorkflow.Children.Filter(taskTypeFilter));

            foreach (var stage in loadResult)
            {
                if ((await new AsyncObjectLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher)
                    .LoadAsync(stage.Children.Filter(taskTypeFilter)))
                    .Select(x => x.ToTask().State)
                    .ToList()
                    .Any(x => x == State.Completed || x == State.OnValidation)) return;
            }

            attachmentsManager.HasCompletedTasks = () => false;
        }

        /// <summary>
        /// A deadline in the year of DateTime.MaxValue is treated as no deadline; e.g. 31 Dec 9999
        /// becomes null, while 31 Dec 2030 is kept.
        /// </summary>
        private PersonEditItem UpdateExecutorField(string value, int position, DateTime? deadline, string role, bool isSame)
        {
            var date = deadline;
            if (date.HasValue && date.Value.Year == DateTime.MaxValue.Year)
                date = null;

            return !isSame
                ? new PersonEditItem(LocalizationResources.TaskDetailsDataNotMatch, position, date, role)
                : new PersonEditItem(value, position, date, role);
        }

        /// <summary>
        /// Each field gets Invalidate as its change callback; differing values show the mismatch
        /// text instead of any task's value.
        /// </summary>
        private StringEditItem UpdateField(string value, bool isSame)
        {
            return !isSame
                ? new StringEditItem(LocalizationResources.TaskDetailsDataNotMatch, Invalidate)
                : new StringEditItem(value, Invalidate);
        }


        /// <summary>
        /// A single task keeps its executor role, while several tasks always get a null role.
        /// </summary>
        private PersonEditItem UpdateInitiatorField()
        {
            var firstTask = _tasks.First();
            var dateTime = firstTask.DateOfAssignment;
            var value = firstTask.GetInitiatorDisplayName(_repository);

            if (_tasks.Count <= 1)
                return new PersonEditItem(value, firstTask.GetInitiatorPosition(), firstTask.DateOfAssignment, firstTask.ExecutorRole);

            bool nameIsSame = _tasks.All(t => t.GetInitiatorDisplayName(_repository).Equals(value));
            // Dates are compared as "g" strings (short date and short time in the current
            // culture), so 10:15:20 and 10:15:50 on the same day count as equal.
            bool isSameDate = _tasks.All(t => t.DateOfAssignment.ToString("g").Equals(dateTime.ToString("g")));
            if (isSameDate && nameIsSame)
                return new PersonEditItem(value, firstTask.GetInitiatorPosition(), dateTime, null);

            if (isSameDate && !nameIsSame)
                return new PersonEditItem(LocalizationResources.TaskDetailsDataNotMatch, firstTask.GetInitiatorPosition(), dateTime, null);

            if (!isSameDate && nameIsSame)
                return new PersonEditItem(value, firstTask.GetInitiatorPosition(), null, null);

            return new PersonEditItem(LocalizationResources.TaskDetailsDataNotMatch, firstTask.GetInitiatorPosition(), null, null);
        }

        /// <summary>
        /// Names always come from the first task; the flag turns false when any task's auditor
        /// sequence differs in content or in order, as SequenceEqual checks order.
        /// </summary>
        private void UpdateAuditorsField()
        {
            var firstTask = _tasks.First();
            _auditorsViewModel.DisplayNamesOfAuditors.Clear();
            _auditorsViewModel.DisplayNamesOfAuditors.AddRange(firstTask.GetAuditorsDisplayNames(_repository));

            IsAuditorsSame = true;

            if (_tasks.Count <= 1)
                return;

            if (_tasks.All(t => t.Auditors.SequenceEqual(firstTask.Auditors)))
                return;

            IsAuditorsSame = false;

        }

        /// <summary>
        /// Releases the repository subscription and the messages view model; without this call the
        /// repository keeps notifying this instance.
        /// </summary>
        public void Dispose()
        {
            _repository.Unsubscribe(_tasks.Select(t => t.Id), this);
            _taskMessagesViewModel?.Dispose();
        }
    }
}
