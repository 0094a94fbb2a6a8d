/*
 * Base view model for editing a multi-stage workflow task. It holds the title, description,
 * stages, auditors, attachments and tags, and turns their changes into a dirty flag and
 * command-state refreshes. The constructor hooks the change events of each part to handlers that
 * mostly end in InvalidateIsDataChanged, which sets the flag, re-queries the commands and raises
 * InfoMessage. Adding an attachment also adds a tag holding the ID of its outermost project
 * ancestor, and removing one drops GUID tags that no remaining attachment matches. Fill copies a
 * Workflow in, padding Stages before adding executors. Derived classes set the readonly rules,
 * which Invalidate pushes into the commands and managers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Office;
using Welletec.Pilot.Client.Tasks.Dialogs.TaskInfo;
using Welletec.Pilot.Client.Tasks.Dialogs.TemplatesManagement;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.Dto;
using Welletec.Pilot.VisualElements.Controls.Navigation;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.VisualElements;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    /// <summary>
    /// Also serves as the IStageManager handed to the auditors view model and to every stage it
    /// creates, so those children call back into this instance.
    /// </summary>
    internal abstract class WorkflowEditViewModelBase : PropertyChangedBase, IStageManager, ITitleProvider
    {
        protected readonly IViewModelContext _viewModelContext;
        protected readonly IDialogService _dialogService;
        protected readonly IProjectionsRepository _repository;
        protected readonly IContextWrapper _context;
        protected readonly IConnectionListener _connectionListener;

        /// <summary>
        /// Created without an execute handler here; only its CanExecute is re-raised by this class.
        /// </summary>
        protected SimpleCommand _submitCommand;
        private DelegateCommand _saveCommand;
        /// <summary>
        /// Can be replaced through the protected AddStageCommand setter, so InvalidateCommandsState
        /// checks it for null.
        /// </summary>
        private IRaiseCanExecuteChangedCommand _addStageCommand;
        private IRaiseCanExecuteChangedCommand _deleteStageCommand;
        private DelegateCommand _saveAsTemplateCommand;

        protected AttachmentsManager _attachmentsManager;
        private ITagsManager _tagsManager;

        private bool _isReadonly;
        private bool _isRoleReadonly;

        protected readonly ObservableCollection<StageViewModel> _stages;

        protected string _taskTitle;
        protected string _taskDescription;
        /// <summary>
        /// Set to true by InvalidateIsDataChanged and combined with the stages' own flags in
        /// IsDataChanged.
        /// </summary>
        protected bool _isDataChanged;

        public abstract string SubmitCommandCaption { get; }

        protected WorkflowEditViewModelBase(IViewModelContext viewModelContext, Guid sourceId)
        {
            if (viewModelContext == null)
            {
                throw new ArgumentNullException("viewModelContext");
            }

            _viewModelContext = viewModelContext;
            _dialogService = _viewModelContext.DialogService;
            _context = _viewModelContext.Context;
            _repository = _context.GetRepository();
            _connectionListener = _viewModelContext.ConnectionListener;

            // Commands are built before any collection is hooked up, so a handler that reaches
            // InvalidateCommandsState finds the submit and save commands present.
            InitializeCommands();

            _stages = new ObservableCollection<StageViewModel>();
            // Adding or removing a stage refreshes the attachments manager's actualize-all
            // command. The same handler is attached to each stage's executor list in AddStage.
            _stages.CollectionChanged += OnExecutorsChanged;

            _attachmentsManager = new AttachmentsManager(viewModelContext, sourceId);
            _attachmentsManager.Attachments.CollectionChanged += CollectionChanged;
            _attachmentsManager.ActualizeNeededChanged += OnActualizeNeededChanged;

            // Passing this makes the auditors view model use this instance as its stage manager.
            _auditorsViewModel = new AuditorsViewModel(_dialogService, _context, _connectionListener, this);
            _auditorsViewModel.DisplayExecutorItems.CollectionChanged += AuditorsCollectionChanged;

            _tagsManager = new TagsManager();
            _tagsManager.Tags.CollectionChanged += TagsCollectionChanged;

            _saveAsTemplateCommand = new DelegateCommand(SaveAsTemplate);
        }

        private void TagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            InvalidateIsDataChanged();
        }

        protected void AuditorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateIsDataChanged();
        }

        protected void OnStageDeadlineChanged(object sender, EventArgs e)
        {
            InvalidateCommandsState();
        }

        protected void OnExecutorsChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            _attachmentsManager.InvalidateActualizeAllCommandState();
        }

        protected void OnActualizeNeededChanged(object sender, EventArgs e)
        {
            InvalidateIsDataChanged();
        }

        /// <summary>
        /// Keeps project tags in step with the attachments. With Remove, every GUID tag is dropped
        /// when no remaining attachment maps to it. This includes GUID tags loaded by LoadTags.
        /// With Add, each new attachment contributes its project ID as a tag unless a tag with that
        /// value already exists. Other actions, such as Reset, only mark the data changed.
        /// </summary>
        protected void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Iterates over a snapshot because tags are removed from the live collection
                // inside the loop.
                foreach (var tagItem in _tagsManager.Tags.ToList())
                {
                    if (tagItem.IsGuidTag && _attachmentsManager.Attachments.Count(
                            a => GetLastProjectId(a.StorageItem).ToString() == tagItem.Value) == 0)
                    {
                        _tagsManager.Tags.Remove(tagItem);
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var attachment = (IAttachment)item;
                    var projectId = GetLastProjectId(attachment.StorageItem);
                    // Guid.Empty means the walk found no project ancestor, so no tag is added.
                    if (projectId != Guid.Empty)
                    {
                        string projectIdStr = projectId.ToString();
                        if (!_tagsManager.Tags.ToList().Exists(t => t.Value == projectIdStr))
                        {
                            _tagsManager.Tags.Add(new ManagedTagItem(projectIdStr, _tagsManager, _repository,
                                                                     _connectionListener, _dialogService.UiThreadDispatcher));
                        }
                    }
                }
            }
            InvalidateIsDataChanged();
            _attachmentsManager.InvalidateActualizeAllCommandState();
        }

        /// <summary>
        /// Walks up the parent chain and overwrites the result at each project it meets, so it
        /// keeps the outermost project. The root, whose Parent is null, is never tested. For
        /// document → folder → project A → project B → root, the loop sets A, then B, and returns
        /// B. It returns Guid.Empty when there is no project or the item itself has no parent.
        /// </summary>
        private static Guid GetLastProjectId(IObject item)
        {
            var projectId = Guid.Empty;
            while (item.Parent != null)
            {
                if (item.Type.IsProject)
                    projectId = item.Id;
                item = item.Parent;
            }
            return projectId;
        }

        private void InitializeCommands()
        {
            _submitCommand = new SimpleCommand();

            _saveCommand = new DelegateCommand(Save, CanSave)
            {
                Icon = Icons.Instance.SaveIcon
            };

            _addStageCommand = new DelegateCommand(AddStage, CanAddStage)
            {
                Icon = Icons.Instance.AddIcon,
                Caption = LocalizationResources.AddStateButtonCaption
            };


            // The parameter is the stage's 1-based Index as a nullable long. A null argument makes
            // DeleteStage do nothing.
            _deleteStageCommand = new DelegateCommand<long?>(DeleteStage, CanDeleteStage)
            {
                Hint = LocalizationResources.StageDeleteHint
            };
        }

        /// <summary>
        /// The command is created in the constructor, not in InitializeCommands, and has no
        /// CanExecute predicate.
        /// </summary>
        public ICommand SaveAsTemplateCommand
        {
            get { return _saveAsTemplateCommand; }
        }

        public virtual bool CanSaveAsTemplate
        {
            get { return true; }
        }

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
        }

        public IRaiseCanExecuteChangedCommand AddStageCommand
        {
            get { return _addStageCommand; }
            protected set
            {
                _addStageCommand = value;
                NotifyOfPropertyChange(() => AddStageCommand);
            }
        }

        public IRaiseCanExecuteChangedCommand DeleteStageCommand
        {
            get { return _deleteStageCommand; }
            protected set
            {
                _deleteStageCommand = value;
                NotifyOfPropertyChange(() => DeleteStageCommand);
            }
        }

        public ITagsManager TagsManager
        {
            get { return _tagsManager; }
        }

        public string InfoMessage
        {
            get
            {
                // True when some attachment's type expects files but its current file snapshot has
                // none. InvalidateIsDataChanged raises this property so the message follows
                // attachment changes.
                var areThereDocumentsWithoutFiles = AttachmentsManager.Attachments.Any(x => !x.StorageItem.ActualFileSnapshot.Files.Any() && x.StorageItem.Type.HasFiles);
                if (areThereDocumentsWithoutFiles)
                    return LocalizationResources.EmptyDocumentRelationMessage;
                return null;
            }
        }

        public IAttachmentsManager AttachmentsManager
        {
            get { return _attachmentsManager; }
        }

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                if (value == _isReadonly)
                {
                    return;
                }
                _isReadonly = value;
                NotifyOfPropertyChange(() => IsReadonly);
            }
        }

        public bool IsRoleReadonly
        {
            get { return _isRoleReadonly; }
            set
            {
                if (value == _isRoleReadonly)
                {
                    return;
                }
                _isRoleReadonly = value;
                NotifyOfPropertyChange(() => IsRoleReadonly);
            }
        }

        /// <summary>
        /// Uses the description when the title is null or empty, and shortens the text with
        /// LimitCharacters(50).
        /// </summary>
        public virtual string Title
        {
            get
            {
                var str = _taskTitle;
                if (String.IsNullOrEmpty(str))
                    str = _taskDescription;
                return str.LimitCharacters(50);
            }
        }

        public ObservableCollection<StageViewModel> Stages
        {
            get { return _stages; }
        }

        public int StagesCount
        {
            get { return _stages.Count; }
        }

        private AuditorsViewModel _auditorsViewModel;

        public AuditorsViewModel AuditorsViewModel
        {
            get { return _auditorsViewModel; }
        }

        /// <summary>
        /// IsReadonly is assigned first because the tags manager copies it and the default
        /// GetIsAttachmentsReadonly reads it. Commands are refreshed last so their CanExecute sees
        /// the new values.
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
        /// By default attachments follow the overall readonly state; derived classes may decouple
        /// them.
        /// </summary>
        protected virtual bool GetIsAttachmentsReadonly()
        {
            return IsReadonly;
        }

        public string TaskTitle
        {
            get { return _taskTitle; }
            // Any assignment, even of the same value, marks the data changed. This includes the
            // assignment made by FillCore.
            set
            {
                _taskTitle = value;
                NotifyOfPropertyChange(() => TaskTitle);
                NotifyOfPropertyChange(() => Title);
                InvalidateIsDataChanged();
            }
        }

        public string TaskDescription
        {
            get { return _taskDescription; }
            set
            {
                _taskDescription = value;
                NotifyOfPropertyChange(() => TaskDescription);
                NotifyOfPropertyChange(() => Title);
                InvalidateIsDataChanged();
            }
        }

        [UsedImplicitly]
        protected void Save()
        {

        }

        protected bool CanSave()
        {
            return !IsReadonly;
        }

        /// <summary>
        /// True once any tracked change has happened here, or while any stage reports its own
        /// change.
        /// </summary>
        public bool IsDataChanged
        {
            get
            {
                if (!_isDataChanged)
                    return _stages.Any(x => x.IsDataChanged);
                return true;
            }
        }

        public override string ToString()
        {
            return "AUIDWorkflowEdit";
        }

        /// <summary>
        /// The new stage gets Index Count + 1, so indexes are 1-based and match positions until a
        /// deletion renumbers them. Both event subscriptions made here are removed again in
        /// DeleteStage.
        /// </summary>
        public void AddStage()
        {
            var stageViewModel = CreateNewStageViewModel();
            stageViewModel.StageDeadlineChanged += OnStageDeadlineChanged;
            stageViewModel.DisplayExecutorItems.CollectionChanged += OnExecutorsChanged;
            _stages.Add(stageViewModel);
            NotifyOfPropertyChange(() => StagesCount);
            InvalidateIsDataChanged();
        }

        public virtual void Fill(Workflow workflow)
        {
            FillCore(workflow);
        }

        protected virtual StageViewModel CreateNewStageViewModel()
        {
            return new StageViewModel(_dialogService, _context, _connectionListener, _stages.Count + 1, this, Guid.NewGuid());
        }

        protected virtual StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            return new StageViewModel(_dialogService, _context, _connectionListener, order, stageManager, stageId);
        }

        protected virtual bool CanAddStage()
        {
            return !IsReadonly;
        }

        /// <summary>
        /// With stages indexed 1, 2 and 3, deleting index 2 removes list position 1. The stage that
        /// held Index 3 moves to position 1 and is decremented to 2, keeping Index equal to
        /// position + 1.
        /// </summary>
        private void DeleteStage(long? index)
        {
            if (!index.HasValue)
                return;

            var realIndex = Convert.ToInt32(index.Value);
            var stage = _stages[realIndex - 1];
            // Confirmation is asked only for stages that have executors. Only an explicit false
            // cancels; a null answer lets the deletion go on.
            if (stage.ExecutorItems.Any())
            {
                var result = _dialogService.AskDeleteConfirmation(string.Format(LocalizationResources.StageDeleteWarningFormatString, index));
                if (result.HasValue && !result.Value)
                    return;
            }
            stage.StageDeadlineChanged -= OnStageDeadlineChanged;
            stage.DisplayExecutorItems.CollectionChanged -= OnExecutorsChanged;

            _stages.RemoveAt(realIndex - 1);
            for (int i = realIndex - 1; i < _stages.Count; i++)
            {
                _stages[i].Index--;
            }

            NotifyOfPropertyChange(() => StagesCount);
            InvalidateIsDataChanged();
        }

        protected virtual bool CanDeleteStage(long? stage)
        {
            return !IsReadonly;
        }

        /// <summary>
        /// Nothing here clears the flag, so once set it stays set for this instance.
        /// </summary>
        private void InvalidateIsDataChanged()
        {
            _isDataChanged = true;
            InvalidateCommandsState();
            NotifyOfPropertyChange(() => InfoMessage);
        }

        protected void InvalidateCommandsState()
        {
            _submitCommand.RaiseCanExecuteChanged();
            _saveCommand.RaiseCanExecuteChanged();
            // The submit and save commands are created in InitializeCommands, while this one may
            // have been replaced by a derived class.
            if (_addStageCommand != null)
            {
                _addStageCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Adds every tag of the source task as is, without the duplicate check that the attachment
        /// handler applies.
        /// </summary>
        protected void LoadTags(ITask sourceTask)
        {
            foreach (string tagText in sourceTask.Tags)
            {
                TagsManager.Tags.Add(new ManagedTagItem(tagText, TagsManager, _repository,
                                                        _connectionListener, _dialogService.UiThreadDispatcher));
            }
        }

        /// <summary>
        /// Serializes the current editor state into a Workflow string and opens the template
        /// management dialog with it.
        /// </summary>
        private void SaveAsTemplate()
        {
            string data = GetTemplateData();
            var model = new TaskTemplatesManagementViewModel(_viewModelContext, data);
            _dialogService.ShowDialog(model);
        }

        private string GetTemplateData()
        {
            Workflow wf = this.ToWorkflow();
            return WorkflowSerializer.Serialize(wf);
        }

        /// <summary>
        /// Attachments are passed through ObjectsLoader, and only objects visible in the repository
        /// reach the attachments manager. Existing stages are reused and padded to the workflow's
        /// count. Stages beyond that count stay as they are, and executors are added to what each
        /// stage already holds rather than replacing it.
        /// </summary>
        private void FillCore(Workflow wf)
        {
            TaskTitle = wf.Title;
            TaskDescription = wf.Description;

            var loader = new ObjectsLoader(_repository, _connectionListener);
            loader.Load(wf.Attachments.Select(x => x.Id), objs =>
            {
                var visible = objs.Where(x => x.IsVisible(_repository));
                AttachmentsManager.LoadAttachments(visible.Select(x => x.Id));
            });

            foreach (var participant in wf.Auditors)
            {
                AuditorsViewModel.AddExecutorFromTemplate(participant);
            }

            // For example, a model with one stage filling from a three-stage workflow calls
            // AddStage twice, so the index loop below finds a stage at every position.
            while (Stages.Count < wf.Stages.Count)
            {
                AddStage();
            }

            for (int i = 0; i < wf.Stages.Count; i++)
            {
                var templateStage = wf.Stages[i];
                var stage = Stages[i];
                foreach (var executor in templateStage.Executors)
                {
                    stage.AddExecutorFromTemplate(executor);
                }
            }
        }
    }
}
