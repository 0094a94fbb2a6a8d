/*
 * Base view model for editing a task workflow. It holds the title and description, an ordered list
 * of stage view models, an auditors stage, attachments, tags, and the save, submit and stage
 * commands. Edits to the text, the stage list, auditors, attachments and tags go through
 * InvalidateIsDataChanged, which sets the changed flag and refreshes command states. Adding an
 * attachment adds a tag for the project above it, and removing one drops project tags that no
 * attachment still backs. Fill rebuilds the model from a Workflow and SaveAsTemplate serializes it
 * back, while subclasses set read-only rules through the virtual Get hooks and Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Core;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [global::System.Obsolete]
    internal abstract class WorkflowViewModelBase : PropertyChangedBase, IStageManager, ITitleProvider
    {
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IDialogService _dialogService;
        protected readonly IProjectionsRepository _repository;
        protected readonly IContextWrapper _context;
        protected readonly IConnectionListener _connectionListener;

        protected readonly ObservableCollection<StageViewModel> _stages;

        protected AttachmentsManager _attachmentsManager;
        protected SimpleCommand _submitCommand;
        protected string _taskTitle;
        protected string _taskDescription;
        /// <summary>
        /// Set to true by edits; nothing in this class clears it.
        /// </summary>
        protected bool _isDataChanged;

        private readonly DelegateCommand _saveAsTemplateCommand;
        private readonly ITagsManager _tagsManager;
        private readonly AuditorsViewModel _auditorsViewModel;

        private bool _isReadonly;
        private bool _isRoleReadonly;

        private DelegateCommand _saveCommand;
        private IRaiseCanExecuteChangedCommand _addStageCommand;
        private IRaiseCanExecuteChangedCommand _deleteStageCommand;

        public abstract string SubmitCommandCaption { get; }

        protected WorkflowViewModelBase(IViewModelContext viewModelContext, Guid sourceId)
        {
            if (viewModelContext == null)
            {
                throw new ArgumentNullException(nameof(viewModelContext));
            }

            _viewModelContext = viewModelContext;

            _dialogService = _viewModelContext.DialogService;
            _context = _viewModelContext.Context;
            _repository = _context.GetRepository();
            _connectionListener = _viewModelContext.ConnectionListener;

            // Builds the default commands before the collections exist. Subclass constructors run
            // after this one and may replace the default submit command, as NewWorkflowViewModel
            // does.
            InitializeCommands();

            _stages = new ObservableCollection<StageViewModel>();
            // Any change to the stage list refreshes the state of the attachments' actualize-all
            // command.
            _stages.CollectionChanged += OnExecutorsChanged;

            _attachmentsManager = new AttachmentsManager(viewModelContext, sourceId);
            _attachmentsManager.Attachments.CollectionChanged += CollectionChanged;
            _attachmentsManager.ActualizeNeededChanged += OnActualizeNeededChanged;
            // The auditors stage gets this view model as its stage manager, and changes to its
            // displayed items mark the workflow as changed.
            _auditorsViewModel = new AuditorsViewModel(_dialogService, _context, this);
            _auditorsViewModel.DisplayExecutorItems.CollectionChanged += AuditorsCollectionChanged;
            _tagsManager = new TagsManager();
            _tagsManager.Tags.CollectionChanged += TagsCollectionChanged;

            _saveAsTemplateCommand = new DelegateCommand(SaveAsTemplate);
        }

        private void TagsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            InvalidateIsDataChanged();
        }

        protected void AuditorsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            InvalidateIsDataChanged();
        }

        protected void OnStageDeadlineChanged(object sender, EventArgs e)
        {
            InvalidateCommandsState();
        }

        protected void OnExecutorsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            _attachmentsManager.InvalidateActualizeAllCommandState();
        }

        protected void OnActualizeNeededChanged(object sender, EventArgs e)
        {
            InvalidateIsDataChanged();
        }

        /// <summary>
        /// Keeps project tags in step with attachments. On Remove, a guid tag is dropped when its
        /// value matches no remaining attachment's project id; the tag list is copied first,
        /// because removing items while enumerating the live collection would throw. On Add, each
        /// new attachment under a project adds that project's id as a tag, unless a tag with the
        /// same value already exists. Replace and Reset actions only mark the data changed.
        /// </summary>
        protected void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var tag in _tagsManager.Tags.ToList())
                {
                    // Values are compared as Guid strings in the same default format used when
                    // these tags are added below.
                    if (tag.IsGuidTag && _attachmentsManager.Attachments.Count(a => GetLastProjectId(a.StorageItem).ToString() == tag.Value) == 0)
                    {
                        _tagsManager.Tags.Remove(tag);
                    }
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (IAttachment addedItem in e.NewItems)
                {
                    var projectGuid = GetLastProjectId(addedItem.StorageItem);
                    // Guid.Empty means no project was found above the attachment, so no tag is
                    // added.
                    if (projectGuid == Guid.Empty)
                        continue;

                    string projectId = projectGuid.ToString();
                    if (!_tagsManager.Tags.ToList().Exists(t => t.Value == projectId))
                    {
                        _tagsManager.Tags.Add(new ManagedTagItem(projectId, _tagsManager, _repository, _connectionListener, _dialogService.UiThreadDispatcher));
                    }
                }
            }

            InvalidateIsDataChanged();

            _attachmentsManager.InvalidateActualizeAllCommandState();
        }

        /// <summary>
        /// Walks up from the item toward the root and records each project it passes, keeping the
        /// last one seen: the topmost project below the root. The root itself is never checked. For
        /// root → P1 → P2 → document, where P1 and P2 are projects, the result is first P2 and then
        /// P1. Returns Guid.Empty when there is no project, including when the item is itself the
        /// root.
        /// </summary>
        private static Guid GetLastProjectId(IObject item)
        {
            Guid result = Guid.Empty;

            while (true)
            {
                if (item.Parent == null)
                    return result;

                if (item.Type.IsProject)
                    result = item.Id;

                item = item.Parent;
            }
        }

        /// <summary>
        /// Save and delete are enabled only while IsReadonly is false; add checks CanAddStages,
        /// which subclasses can override.
        /// </summary>
        private void InitializeCommands()
        {
            _submitCommand = new SimpleCommand();
            _saveCommand = new DelegateCommand(Save, CanSave) { Icon = Icons.Instance.SaveIcon };
            _addStageCommand = new DelegateCommand<TaskKind?>(AddStage, CanAddStage) { Icon = Icons.Instance.AddIcon, Caption = LocalizationResources.AddStateButtonCaption };
            _deleteStageCommand = new DelegateCommand<long?>(DeleteStage, CanDeleteStage) { Hint = LocalizationResources.StageDeleteHint };
        }

        public ICommand SaveAsTemplateCommand => _saveAsTemplateCommand;
        public virtual bool CanSaveAsTemplate => true;
        public ICommand SubmitCommand => _submitCommand;
        public ICommand SaveCommand => _saveCommand;

        public IRaiseCanExecuteChangedCommand AddStageCommand
        {
            get => _addStageCommand;
            // Subclasses may swap this command or set it to null; the notification lets bound
            // views pick up the new value.
            protected set
            {
                _addStageCommand = value;
                NotifyOfPropertyChange(nameof(AddStageCommand));
            }
        }

        public IRaiseCanExecuteChangedCommand DeleteStageCommand
        {
            get => _deleteStageCommand;
            protected set
            {
                _deleteStageCommand = value;
                NotifyOfPropertyChange(nameof(DeleteStageCommand));
            }
        }

        public ITagsManager TagsManager => _tagsManager;

        public string InfoMessage
        {
            get
            {
                // Returns a warning when any attachment whose type has files has none in its
                // actual snapshot, and null otherwise; InvalidateIsDataChanged re-raises it.
                return AttachmentsManager.Attachments.Any(x => !x.StorageItem.ActualFileSnapshot.Files.Any() && x.StorageItem.Type.HasFiles) 
                           ? LocalizationResources.EmptyDocumentRelationMessage 
                           : null;
            }
        }
        
        public IAttachmentsManager AttachmentsManager => _attachmentsManager;

        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                if (value == _isReadonly)
                    return;

                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        public bool IsRoleReadonly
        {
            get => _isRoleReadonly;
            set
            {
                if (value == _isRoleReadonly)
                    return;

                _isRoleReadonly = value;
                NotifyOfPropertyChange(nameof(IsRoleReadonly));
            }
        }

        /// <summary>
        /// Uses the title, or the description when the title is null or empty, cut to 50 characters
        /// by LimitCharacters.
        /// </summary>
        public virtual string Title =>
            (string.IsNullOrEmpty(_taskTitle) ? _taskDescription : _taskTitle).LimitCharacters(50);

        public ObservableCollection<StageViewModel> Stages => _stages;
        public int StagesCount => _stages.Count;
        public AuditorsViewModel AuditorsViewModel => _auditorsViewModel;

        /// <summary>
        /// Recomputes read-only state from the virtual hooks and pushes it to tags and attachments.
        /// IsReadonly is set first, because TagsManager and the default GetIsAttachmentsReadonly
        /// both read it.
        /// </summary>
        public void Invalidate()
        {
            IsReadonly = GetIsReadonly();
            IsRoleReadonly = GetIsRoleReadonly();
            TagsManager.IsReadonly = IsReadonly;
            AttachmentsManager.IsReadonly = GetIsAttachmentsReadonly();

            InvalidateCommandsState();
        }

        protected virtual bool GetIsReadonly()
        {
            return false;
        }

        protected virtual bool GetIsRoleReadonly()
        {
            return false;
        }

        /// <summary>
        /// Defaults to the workflow's read-only flag; an override can lock attachments separately.
        /// </summary>
        protected virtual bool GetIsAttachmentsReadonly()
        {
            return IsReadonly;
        }

        public string TaskTitle
        {
            get => _taskTitle;
            // There is no equality check, so any assignment, even of the same text, notifies Title
            // (which derives from this value) and marks the data changed.
            set
            {
                _taskTitle = value;
                NotifyOfPropertyChange(nameof(TaskTitle));
                NotifyOfPropertyChange(nameof(Title));
                InvalidateIsDataChanged();
            }
        }

        public string TaskDescription
        {
            get => _taskDescription;
            set
            {
                _taskDescription = value;
                NotifyOfPropertyChange(nameof(TaskDescription));
                NotifyOfPropertyChange(nameof(Title));
                InvalidateIsDataChanged();
            }
        }

        public virtual bool CanAddStages => !IsReadonly;

        protected void Save()
        {
        }

        protected bool CanSave()
        {
            return !IsReadonly;
        }

        /// <summary>
        /// True once an edit has set the flag here, or when any stage reports changes of its own.
        /// </summary>
        public bool IsDataChanged => _isDataChanged || _stages.Any(x => x.IsDataChanged);

        public override string ToString()
        {
            return "AUIDWorkflowEdit";
        }

        /// <summary>
        /// Creates a stage through the virtual factory and subscribes to its deadline and executor
        /// changes; DeleteStage detaches these same handlers. The new stage is appended, so Fill
        /// finds it at the index it has just filled.
        /// </summary>
        public void AddStage(TaskKind? taskKind)
        {
            var stageViewModel = CreateNewStageViewModel(taskKind);

            stageViewModel.StageDeadlineChanged += OnStageDeadlineChanged;
            stageViewModel.DisplayExecutorItems.CollectionChanged += OnExecutorsChanged;

            _stages.Add(stageViewModel);
            NotifyOfPropertyChange(nameof(StagesCount));

            InvalidateIsDataChanged();
        }

        public virtual void Fill(Workflow workflow)
        {
            FillCore(workflow);
        }

        protected virtual StageViewModel CreateNewStageViewModel(TaskKind? taskKind)
        {
            // Stages are numbered from 1: the order is the count before the add, plus 1. The base
            // version ignores taskKind.
            return new StageViewModel(_dialogService, _context, _stages.Count + 1, this, Guid.NewGuid(), true);
        }

        protected virtual StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            return new StageViewModel(_dialogService, _context, order, stageManager, stageId, true);
        }

        protected bool CanAddStage(TaskKind? taskKind)
        {
            return CanAddStages;
        }

        /// <summary>
        /// index is the 1-based stage order. With 4 stages and index 2, list position 1 is removed,
        /// and the stages now at positions 1 and 2 (formerly 3 and 4) have their Index lowered to 2
        /// and 3. A stage with executors is removed only after the user confirms; an empty stage is
        /// removed without asking. An index outside 1..Count makes the list access throw.
        /// </summary>
        private void DeleteStage(long? index)
        {
            if (!index.HasValue)
                return;

            var i = Convert.ToInt32(index.Value);
            var stageViewModelForDelete = _stages[i - 1];

            if (stageViewModelForDelete.ExecutorItems.Any()
                && _dialogService.AskDeleteConfirmation(string.Format(LocalizationResources.StageDeleteWarningFormatString, index)) == false)
            {
                return;
            }

            // Handlers are detached before removal, so the removed stage no longer calls into this
            // view model.
            stageViewModelForDelete.StageDeadlineChanged -= OnStageDeadlineChanged;
            stageViewModelForDelete.DisplayExecutorItems.CollectionChanged -= OnExecutorsChanged;

            _stages.RemoveAt(i - 1);

            for (int j = i - 1; j < _stages.Count; j++)
            {
                _stages[j].Index--;
            }

            NotifyOfPropertyChange(nameof(StagesCount));
            InvalidateIsDataChanged();
        }

        protected virtual bool CanDeleteStage(long? stage)
        {
            return !IsReadonly;
        }

        /// <summary>
        /// Sets the flag, refreshes command states, and re-raises InfoMessage because the
        /// attachments may have changed.
        /// </summary>
        private void InvalidateIsDataChanged()
        {
            _isDataChanged = true;
            InvalidateCommandsState();
            NotifyOfPropertyChange(nameof(InfoMessage));
        }

        protected void InvalidateCommandsState()
        {
            _submitCommand.RaiseCanExecuteChanged();
            _saveCommand.RaiseCanExecuteChanged();
            // The null check covers subclasses that set AddStageCommand to null, as
            // NewWorkflowViewModel does.
            _addStageCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Adds each of the task's tags without checking for duplicates; each addition fires
        /// TagsCollectionChanged and so marks the data changed.
        /// </summary>
        protected void LoadTags(ITask sourceTask)
        {
            foreach (var tagValue in sourceTask.Tags)
            {
                TagsManager.Tags.Add(new ManagedTagItem(tagValue, TagsManager, _repository, _connectionListener, _dialogService.UiThreadDispatcher));
            }
        }

        /// <summary>
        /// Converts the current editor state to a Workflow, serializes it to text, and opens the
        /// template management dialog with that text.
        /// </summary>
        private void SaveAsTemplate()
        {
            var json = GetTemplateData();
            var vm = new Client.TasksNext.TaskTemplatesManagementViewModel(_viewModelContext, json);
            _dialogService.ShowDialog(vm);
        }

        private string GetTemplateData()
        {
            var workflow = this.ToWorkflow();
            return Client.Tasks.TaskTemplates.WorkflowSerializer.Serialize(workflow);
        }

        /// <summary>
        /// Rebuilds the editor from a workflow. Stages are cleared first so that Stages[i] is the
        /// stage just added for wf.Stages[i]. Setting the title and description marks the data
        /// changed. Attachments arrive later through the loader callback, which keeps only those
        /// visible in the repository, and auditors are added before the stages.
        /// </summary>
        private void FillCore(Workflow wf)
        {
            _stages.Clear();

            TaskTitle = wf.Title;
            TaskDescription = wf.Description;

            var loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            loader.Load(wf.Attachments.Select(x => x.Id),
                loaded =>
                {
                    var visible = loaded.Where(x => x.IsVisible(_repository));
                    AttachmentsManager.LoadAttachments(visible.Select(x => x.Id));
                });

            foreach (var auditor in wf.Auditors)
            {
                AuditorsViewModel.AddExecutorFromTemplate(auditor);
            }

            for (int i = 0; i < wf.Stages.Count; i++)
            {
                var stage = wf.Stages[i];
                // Only version 2 stages take their kind from the stored data; a stage of any other
                // version is loaded as a Control stage.
                var kind = stage.Version == 2 ? stage.Kind.ToClientTaskKind() : TaskKind.Control;

                AddStage(kind);

                var stageVm = Stages[i];
                foreach (var executor in stage.Executors)
                {
                    stageVm.AddExecutorFromTemplate(executor);
                }
            }
        }
    }
}
