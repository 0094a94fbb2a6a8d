/*
 * Shows the tasks linked to one object as a sortable list. The constructor restores saved
 * settings, loads the tasks and subscribes to changes of the object. ReloadTasks picks task ids
 * from the object's relations and hands them to an ObjectsLoader, whose callback TasksLoaded wraps
 * the loaded tasks into node view models, subscribes to them and queues a re-sort. Notify reruns
 * ReloadTasks when the object or a listed task changes. _loadingIds holds the ids still being
 * loaded, and IsLoading stays true until that set is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tasks;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using ITaskTemplatesProvider = Welletec.Pilot.ProjectionsRepository.ITaskTemplatesProvider;
using TaskTemplate = Welletec.Pilot.Client.Tasks.TaskTemplates.TaskTemplate;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView
{
    [Obsolete]
    internal class LinkedTasksViewModel : TasksListViewModelBase, ITasksListViewModel, ITaskTemplateViewModel, ITaskDetailsManager, ISupportSettingsSerialization, IObjectsListener, ITitleProvider
    {
        /// <summary>Идентификаторы загружаемых задач.</summary>
        private readonly HashSet<Guid> _loadingIds = new HashSet<Guid>();

        /// <summary>
        /// The object whose relations decide which tasks are listed; the constructor requires it
        /// and throws when it is null.
        /// </summary>
        private readonly IObjectNodeViewModel _objectNodeViewModel;

        /// <summary>
        /// Optional file version to filter by. When it is null, relations are matched against the
        /// object's actual file snapshot, and new tasks may always be created.
        /// </summary>
        private readonly FileSnapshotViewModel _selectedVersion;
        private readonly DelegateCommand<SortStateS> _sortCommand;
        private SortStateS _sortState;

        private bool _isLoading;
        private ObservableCollection<object> _toolbarItems;

        public LinkedTasksViewModel(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager, IObjectNodeViewModel objectNodeViewModel, FileSnapshotViewModel selectedVersion = null)
            : base(viewModelContext, multiSelectManager)
        {
            if (objectNodeViewModel == null)
            {
                throw new ArgumentNullException(nameof(objectNodeViewModel));
            }

            _objectNodeViewModel = objectNodeViewModel;
            _selectedVersion = selectedVersion;

            // The command only assigns SortState; the property setter does the re-sort, the
            // toolbar rebuild and the settings save.
            _sortCommand = new DelegateCommand<SortStateS>(s => { SortState = s; });

            // Settings are restored before the first load, so the stored sort state is in place
            // when the loaded tasks get sorted.
            SettingsSerializer.Current.Restore(this);

            ReloadTasks();
            UpdateTaskToolbar();

            // Subscribing to the object itself lets Notify reload the list when the object
            // changes, for example when a task relation is added.
            Repository.Subscribe(new[] {objectNodeViewModel.RealId}, this);
        }

        public ObservableCollection<object> ToolbarItems => _toolbarItems;

        /// <summary>
        ///     Можно ли создавать новую задачу исходя из текущей версии объекта
        /// </summary>
        public bool CanCreateNewTask => _selectedVersion == null || _selectedVersion.IsActual;

        public ICommand SortCommand => _sortCommand;

        public ICommand GroupCommand
        {
            get
            {
                return new DelegateCommand(() => { });
            }
        }

        public ICommand LoadMoreTasksCommand { get; }

        public Request SelectedObjectId { get; }

        public ITaskTemplatesProvider TaskTemplatesProvider => _viewModelContext.TaskTemplatesProvider;
        public IExtensionsObserver ExtensionsObserver => _viewModelContext.ExtensionsObserver;

        public virtual bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        #region StubProperties

        public bool CanLoadMoreTasks { get; }

        #endregion

        public ICommand OnDoubleClickCommand
        {
            get
            {
                return new DelegateCommand<object>(param =>
                {
                    var task = param as TaskNodeViewModel;
                    if (task == null)
                    {
                        return;
                    }

                    _viewModelContext.Context.GetNavigationProvider().ShowObject(task.NavigationId);
                }, CanNavigateToTask) { Caption = LocalizationResources.NavigateToTaskCaption };
            }
        }

        /// <summary>
        /// Navigation is allowed only when one of the current person's org units is the task's
        /// initiator position, its executor position or one of its auditor positions. For example,
        /// a user whose units include only the executor position may still navigate.
        /// </summary>
        private bool CanNavigateToTask(object param)
        {
            var task = param as ITaskNodeViewModel;
            if (task == null) { return false; }

            var itask = task.StorageItem.ToTask();
            var repository = _viewModelContext.Context.GetRepository();
            var currentUser = repository.CurrentPerson();

            var isInitiator = currentUser.AllOrgUnits.Contains(itask.InitiatorPosition.Id);
            var isExecutor = currentUser.AllOrgUnits.Contains(itask.ExecutorPosition.Id);

            var auditorIds = itask.Auditors.Select(orgUnit => orgUnit.Id);
            var isAuditor = currentUser.AllOrgUnits.Any(u => auditorIds.Contains(u));

            return isInitiator || isExecutor || isAuditor;
        }

        /// <summary>
        /// Write-only binding target. A node counts as selected only if it is in the passed list,
        /// so null or an empty list clears every node's selection. The toolbar is then rebuilt.
        /// </summary>
        public IList SelectedNodesSet
        {
            set
            {
                var selectedNodes = value != null
                    ? value.OfType<ITaskNodeViewModel>().ToList()
                    : new List<ITaskNodeViewModel>();
                foreach (var node in _tasks)
                    node.IsSelected = selectedNodes.Contains(node);
                UpdateTaskToolbar();
            }
        }

        #region Sorting

        /// <summary>
        /// Stored per user. Every assignment re-sorts the view, rebuilds the toolbar and saves the
        /// settings, even when the value is unchanged.
        /// </summary>
        [SerializableSetting(StoreKind.User)]
        public SortStateS SortState
        {
            get { return _sortState; }
            set
            {
                _sortState = value;
                ApplySortState();
                SettingsSerializer.Current.Save(this);
            }
        }

        public GroupStateS GroupState { get; set; }

        #endregion

        #region Implementation tools

        /// <summary>
        /// Drops the subscriptions to the current nodes and clears them, then keeps task relations
        /// whose VersionId is unset (default DateTime) or equals the chosen version's date. Without
        /// a chosen version, that date is the actual snapshot's creation time. Example: with no
        /// chosen version and an actual snapshot created at T, relations with VersionId T or
        /// default are kept, and one tied to an earlier snapshot is skipped. With no ids left the
        /// list stays empty and IsLoading is not changed.
        /// </summary>
        public void ReloadTasks()
        {
            Repository.Unsubscribe(_tasks.Select(x => x.StorageItem.Id), this);
            _tasks.Clear();

            var taskIds = _objectNodeViewModel.StorageItem.Relations
                .Where(x => x.Type == RelationType.Task || x.Type == RelationType.Task)
                .Where(x => x.VersionId == default(DateTime) || x.VersionId == (_selectedVersion?.DateUtc ?? _objectNodeViewModel.StorageItem.ActualFileSnapshot.Created))
                .Select(x => x.TargetId)
            .ToList();

            if (taskIds.Any())
            {
                IsLoading = true;
                // The pending ids are added to the set rather than replacing it, so after
                // overlapping reloads IsLoading is cleared only once every request has reported
                // back.
                _loadingIds.UnionWith(taskIds);
                new ObjectsLoader(Repository, _viewModelContext.ConnectionListener, _viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.High)
                    .Load(taskIds, TasksLoaded);
            }
        }

        /// <summary>
        /// This override and the three that follow it attach the listed object to the new task
        /// through the task's attachments manager.
        /// </summary>
        protected override NewWorkflowViewModel CreatNewTask()
        {
            var tvm = base.CreatNewTask();
            tvm.AttachmentsManager.LoadAttachments(new[] { _objectNodeViewModel.StorageItem.Id });
            return tvm;
        }

        protected override async Task<NewAgreementWorkflowViewModel> CreatNewAgreementTask()
        {
            // The object must pass the agreement-attachment check first; if it fails, null is
            // returned and no base view model is built.
            if (!await ObjectsViewModel.CanAttachToAgreementTask(new List<IObject> { _objectNodeViewModel.StorageItem }, _viewModelContext))
            {
                return null;
            }

            var tvm = await base.CreatNewAgreementTask();
            tvm.AttachmentsManager.LoadAttachments(new[] { _objectNodeViewModel.StorageItem.Id });
            return tvm;
        }

        protected override NewReviewWorkflowViewModel CreatNewReviewTask()
        {
            var tvm = base.CreatNewReviewTask();
            tvm.AttachmentsManager.LoadAttachments(new[] { _objectNodeViewModel.StorageItem.Id });
            return tvm;
        }

        protected override async Task<WorkflowViewModelBase> NewTaskFromTemplate(TaskTemplate template, IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
        {
            // Only agreement templates need the attachment check; other template kinds go straight
            // to the base method.
            if (template.Workflow.Kind == WorkflowKind.Agreement)
            {
                if (!await ObjectsViewModel.CanAttachToAgreementTask(new List<IObject> { _objectNodeViewModel.StorageItem }, _viewModelContext))
                {
                    return null;
                }
            }
            var tvm = await base.NewTaskFromTemplate(template, viewModelContext, multiSelectManager);
            tvm.AttachmentsManager.LoadAttachments(new[] { _objectNodeViewModel.StorageItem.Id });
            return tvm;
        }

        /// <summary>
        /// Called by the loader with the loaded objects. Their ids leave the pending set, and only
        /// task objects that are not in the list yet become nodes, so a repeated callback adds
        /// nothing. All the new nodes are subscribed, but nodes in the Removed state are not shown.
        /// </summary>
        private void TasksLoaded(IEnumerable<IObject> objects)
        {
            _loadingIds.ExceptWith(objects.Select(x => x.Id));

            var tasksForAdd = objects
                .Where(x => x.IsTask() && _tasks.FirstOrDefault(t => t.StorageItem.Id == x.Id) == null)
                .Select(x => new TaskNodeViewModel(x, Repository, _viewModelContext.ConnectionListener, this, _viewModelContext.DialogService.UiThreadDispatcher))
                .ToList();

            Repository.Subscribe(tasksForAdd.Select(x => x.StorageItem.Id), this);
            _tasks.AddRange(tasksForAdd
                .Where(x => x.State != State.Removed).ToList());

            // Sorting is queued on the UI dispatcher at background priority instead of running
            // here.
            _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(new Action(ApplySortState), DispatcherPriority.Background);

            // An id whose object never arrives stays in _loadingIds, and IsLoading then stays
            // true.
            if (!_loadingIds.Any())
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The sort is applied by property name, for example the default DateOfAssignment,
        /// descending.
        /// </summary>
        private void ApplySortState()
        {
            _tasksViewSource.SetSort<TaskNodeViewModel>(SortState.PropertyName, SortState.SortDirection);
            UpdateTaskToolbar();
        }

        string ISupportSettingsSerialization.UniqueName => "LinkedTasksViewModel";

        /// <summary>
        /// Used when no stored value exists: newest assignment date first.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName["SortState"] = new SortStateS("DateOfAssignment", ListSortDirection.Descending);
        }
        #endregion

        #region Obsolete

        public void UpdateTaskDetails()
        {
        }

        /// <summary>
        /// A new collection is built each time instead of editing the old one, so only the property
        /// change notification lets the bound view see the new items.
        /// </summary>
        public void UpdateTaskToolbar()
        {
            _toolbarItems = new ObservableCollection<object>();
            LinkedTasksListToolbarFiller.Fill(new ToolbarBuilder(_toolbarItems), this);
            NotifyOfPropertyChange(nameof(ToolbarItems));
        }

        #endregion

        #region IObjectsListener

        /// <summary>
        /// Reloads the whole list when the ids include the object's own id or the id of any listed
        /// task. For example, ids {A}, where A is a listed task, cause a reload, while ids of
        /// unrelated objects are ignored.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // The ids are materialized once because both All checks enumerate them.
            var guids = ids as Guid[] ?? ids.ToArray();
            var taskIds = _tasks.Select(taskId => taskId.StorageItem.Id);
            if (guids.All(x => x != _objectNodeViewModel.StorageItem.Id) && guids.All(x => !taskIds.Contains(x)))
            {
                return;
            }

            ReloadTasks();
        }

        #endregion

        #region ITitleProvider

        public string Title => LocalizationResources.Tasks;

        #endregion
    }
}
