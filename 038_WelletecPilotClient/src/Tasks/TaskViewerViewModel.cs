/*
 * Drives a task list view. It runs a repository search for the selected filter and receives the
 * matching ids through UpdateSearchResult. It then loads the ids not yet shown as
 * TaskNodeViewModel items and adds them to, or removes them from, the base list. Selection changes
 * rebuild the details view model, the toolbar and the tab title, and a pending _taskToSelectId
 * lets a selection that was requested before its node existed be applied once loading finishes.
 * Tasks opened through ShowTask are kept as pinned nodes and merged into the results of the filter
 * their state maps to. Sorting and grouping are applied to the list's collection view and
 * persisted through SettingsSerializer; Initialize restores those settings before the first
 * search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using ITaskTemplatesProvider = Welletec.Pilot.ProjectionsRepository.ITaskTemplatesProvider;
using Application = System.Windows.Application;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Acts as the search listener for its own searches: Search registers this instance with the
    /// repository, and only callbacks carrying the current search definition id are accepted.
    /// </summary>
    [Obsolete]
    internal class TaskViewerViewModel : TasksListViewModelBase, ISearchListener, ITaskDetailsManager, ISupportSettingsSerialization, ITaskViewerViewModel, ITasksListViewModel, ITaskTemplateViewModel
    {
        /// <summary>
        /// Not readonly because Reconnect replaces it with the new context's repository before
        /// running Initialize again.
        /// </summary>
        private IProjectionsRepository _repository;
        private readonly IExtensionsObserver _extensions;
        private readonly ITitleChangeProvider _titleChangeProvider;
        /// <summary>
        /// Turns a parsed search box expression into the request string that is passed to Search.
        /// </summary>
        private readonly TaskSearchExpressionContext _searchExpressionConverter;
        private readonly DelegateCommand<ISearchExpression> _searchCommand;

        private TaskFiltersViewModel _taskFiltersViewModel;
        private TaskDetailsViewModel _taskDetailsViewModel;
        private readonly DelegateCommand _showTaskTemplatesManagementViewCommand;
        private readonly DelegateCommand<TaskNodeViewModel> _selectItemCommand;
        private readonly DelegateCommand<TaskVersion> _selectVersionCommand;
        private readonly DelegateCommand<SortStateS> _sortCommand;
        private readonly DelegateCommand<GroupStateS> _groupCommand;
        private readonly DelegateCommand<string> _pluginMenuItemCommand;
        private readonly DelegateCommand _loadMoreTasksCommand;
        private ObservableCollection<object> _toolbarItems;

        /// <summary>
        /// False while Initialize clears the list and restores settings, so Search and
        /// ApplyGroupAndSort do nothing until the explicit calls at the end of Initialize.
        /// </summary>
        private bool _isInitialized;
        private bool _isLoading;
        /// <summary>
        /// Second half of the CanLoadMoreTasks condition. It is cleared whenever loading starts and
        /// when a load-more request begins.
        /// </summary>
        private bool _canLoadMoreTasks;
        private bool _isActive;

        /// <summary>
        /// Id of the live repository search, or null when none is running. Results that carry any
        /// other id are ignored.
        /// </summary>
        private Guid? _filterSearchDefinitionId;
        /// <summary>
        /// Ids from the last search report. It stays null until the first result arrives, which
        /// keeps ReloadChildren from touching the list before then.
        /// </summary>
        private IEnumerable<Guid> _searchResult;
        private long _totalSearchResults;
        /// <summary>
        /// Task the user asked to select. It is kept while its node may not be loaded yet and is
        /// reapplied after each batch in ChildrenLoaded. A non-empty selection resets it to
        /// Guid.Empty.
        /// </summary>
        private Guid _taskToSelectId;
        /// <summary>
        /// Maximum number of results requested per search. It grows by 1000 on each LoadMoreTasks
        /// call and is reset to 1000 by Clear and by a filter change.
        /// </summary>
        private int _searchResultsToLoad = 1000;
        private SortStateS _sortState;
        private GroupStateS _groupState;

        /// <summary>
        /// Pinned tasks opened through ShowTask, keyed by object id. They persist across searches
        /// and are merged into the results whenever their state maps to the selected filter.
        /// </summary>
        private readonly Dictionary<Guid, TaskNodeViewModel> _tasksToShow = new Dictionary<Guid, TaskNodeViewModel>();
        /// <summary>
        /// Ids requested from an ObjectsLoader whose objects have not returned yet, so repeated
        /// reloads do not request them again.
        /// </summary>
        private readonly HashSet<Guid> _loadingIds = new HashSet<Guid>();

        public event EventHandler<SelectedTaskNodesChangedEventArgs> SelectedNodesChanged;

        /// <summary>
        /// Only titleChangeProvider is checked here; the other dependencies are read from
        /// viewModelContext. Initialize runs last, so every command already exists when the toolbar
        /// is filled.
        /// </summary>
        public TaskViewerViewModel(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager,
            ITitleChangeProvider titleChangeProvider) : base(viewModelContext, multiSelectManager)
        {
            if (titleChangeProvider == null)
            {
                throw new ArgumentNullException(nameof(titleChangeProvider));
            }

            _repository = viewModelContext.Context.GetRepository();
            _extensions = viewModelContext.ExtensionsObserver;
            TaskTemplatesProvider = viewModelContext.TaskTemplatesProvider;
            _titleChangeProvider = titleChangeProvider;
            
            _searchCommand =
                new DelegateCommand<ISearchExpression>(Search,
                    CanSearch);
            _searchExpressionConverter = new TaskSearchExpressionContext(viewModelContext.Context, viewModelContext.DialogService);
            _showTaskTemplatesManagementViewCommand = new DelegateCommand(ShowTaskTemplatesManagementView)
            {
                Caption = LocalizationResources.TaskTemplatesManagementMenuHeader,
                Hint = LocalizationResources.TaskTemplatesManagementMenuHeader,
                Icon = Theme.Icons.Instance.TaskTemplatesManagementIcon
            };

            _selectItemCommand = new DelegateCommand<TaskNodeViewModel>((item) =>
            {
                SelectNode(item.StorageItem.Id);
            });

            _selectVersionCommand = new DelegateCommand<TaskVersion>(SelectVersion);
            
            _sortCommand = new DelegateCommand<SortStateS>((s) =>
            {
                SortState = s;
            });

            _groupCommand = new DelegateCommand<GroupStateS>((s) =>
            {
                GroupState = s;
            });

            // Forwards the clicked item name to every registered task context menu extension, in
            // the order the observer returns them.
            _pluginMenuItemCommand = new DelegateCommand<string>((itemName) =>
            {
                foreach (var menu in _extensions.GetService<SDK.ITaskContextMenu>())
                    menu.OnMenuItemClick(itemName);
            });

            _loadMoreTasksCommand = new DelegateCommand(LoadMoreTasks);

            Initialize();
        }

        public ICommand ShowCounter
        {
            // Builds a new command on each read; the command opens a window that shows a Counter
            // bound to the tasks view.
            get { return new DelegateCommand((() => new Window{DataContext = Tasks.View, Content = new Counter()}.Show())); }
        }
        
        public TaskSearchExpressionContext SearchExpressionConverter
        {
            get { return _searchExpressionConverter; }
        }

        public DelegateCommand<ISearchExpression> SearchCommand
        {
            get { return _searchCommand; }
        }

        public IExtensionsObserver ExtensionsObserver
        {
            get { return _extensions; }
        }

        public ITaskTemplatesProvider TaskTemplatesProvider { get; }

        public ObservableCollection<object> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        public virtual bool IsTaskDetailViewModelAvailable
        {
            get { return true; }
        }

        public virtual string SerializationId
        {
            get { return null; }
        }

        public TaskDetailsViewModel TaskDetailsViewModel
        {
            get { return _taskDetailsViewModel; }
            // The previous details view model is deactivated and disposed before it is replaced,
            // so nothing may keep using it. When IsTaskDetailViewModelAvailable is false, the
            // value is dropped and null is stored. The new instance takes on the current activity
            // flag.
            set
            {
                _taskDetailsViewModel?.SetIsActive(false);
                _taskDetailsViewModel?.Dispose();
                _taskDetailsViewModel = IsTaskDetailViewModelAvailable ? value : null;
                _taskDetailsViewModel?.SetIsActive(_isActive);
                NotifyOfPropertyChange("TaskDetailsViewModel");
            }
        }

        public TaskFiltersViewModel TaskFiltersViewModel
        {
            get { return _taskFiltersViewModel; }
            set
            {
                _taskFiltersViewModel = value;
                NotifyOfPropertyChange("TaskFiltersViewModel");
            }
        }

        public bool CanCreateNewTask => true;

        public bool CanLoadMoreTasks
        {
            // Example: with 1000 requested and 2500 found, more can be loaded unless a load is
            // running; once 3000 are requested, it returns false.
            get { return _searchResultsToLoad < _totalSearchResults && _canLoadMoreTasks; }
            set
            {
                _canLoadMoreTasks = value;
                NotifyOfPropertyChange("CanLoadMoreTasks");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange("IsLoading");
                // Each change of loading state also sets the load-more flag to its opposite, so
                // load-more is disabled while any load runs.
                CanLoadMoreTasks = !_isLoading;
            }
        }

        public Request SelectedObjectId
        {
            // Wraps the pending selection id in a new Request on every read; SelectNode raises the
            // change notification for it.
            get { return new Request(_taskToSelectId); }
        }

        [SerializableSetting]
        public SortStateS SortState
        {
            get { return _sortState; }
            set
            {
                // Assigning an equal value does nothing. Otherwise the view is re-sorted and the
                // settings are saved.
                if (Equals(_sortState, value))
                    return;

                _sortState = value;
                ApplyGroupAndSort();
                SettingsSerializer.Current.Save(this);
            }
        }

        [SerializableSetting]
        public GroupStateS GroupState
        {
            get { return _groupState; }
            set
            {
                if (Equals(_groupState, value))
                    return;

                _groupState = value;
                ApplyGroupAndSort();
                SettingsSerializer.Current.Save(this);
            }
        }

        /// <summary>
        /// Key under which SettingsSerializer stores SortState and GroupState for this view.
        /// </summary>
        string ISupportSettingsSerialization.UniqueName => "TaskViewerViewModel";

        public override DelegateCommand<TaskNodeViewModel> SelectItemCommand
        {
            get { return _selectItemCommand; }
        }

        public override DelegateCommand<TaskVersion> SelectVersionCommand
        {
            get { return _selectVersionCommand; }
        }

        public ICommand ShowTaskTemplatesManagementViewCommand
        {
            get { return _showTaskTemplatesManagementViewCommand; }
        }

        public ICommand SortCommand
        {
            get { return _sortCommand; }
        }

        public ICommand GroupCommand
        {
            get { return _groupCommand; }
        }

        public ICommand LoadMoreTasksCommand
        {
            get { return _loadMoreTasksCommand; }
        }

        public ICommand PluginMenuItemCommand
        {
            get { return _pluginMenuItemCommand; }
        }
        
        public ICommand OnDoubleClickCommand { get; }

        public long TotalSearchResults
        {
            get { return _totalSearchResults; }
            set
            {
                _totalSearchResults = value;
                NotifyOfPropertyChange("TotalSearchResults");
            }
        }

        public int SearchResultsToLoad
        {
            get { return _searchResultsToLoad; }
            set
            {
                _searchResultsToLoad = value;
                NotifyOfPropertyChange("SearchResultsToLoad");
            }
        }

        public void UpdateTaskToolbar()
        {
            // A fresh collection is built and announced each time, instead of editing the old one
            // in place.
            _toolbarItems = new ObservableCollection<object>();
            TaskViewerToolbarFiller.Fill(new ToolbarBuilder(_toolbarItems), this);
            NotifyOfPropertyChange("ToolbarItems");
        }

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found,
            long totalResults, SearchResultKind searchResultsKind)
        {
            // Results from a stopped or replaced search are dropped, because only the current
            // definition id passes.
            if (_filterSearchDefinitionId != searchDefinitionId)
            {
                return;
            }

            TotalSearchResults = totalResults;
            // A null result counts as an empty set, so ReloadChildren then removes every task that
            // is not pinned to the current filter.
            _searchResult = found ?? new HashSet<Guid>();
            ReloadChildren();
        }

        public void SetSelectedNodes(IList selection)
        {
            // A null selection counts as empty, which clears IsSelected on all tasks and leaves no
            // details view model.
            var selectionList = selection?.Cast<TaskNodeViewModel>().ToList() ?? new List<TaskNodeViewModel>();
            var newSelectionIds = new HashSet<Guid>(selectionList.Select(x => x.StorageItem.Id));
            // Only a non-empty selection clears the pending id, so a selection emptied during a
            // reload still lets the requested task be selected later.
            if (selectionList.Any())
            {
                _taskToSelectId = Guid.Empty;
            }

            _tasks.ForEach(x => { x.IsSelected = newSelectionIds.Contains(x.StorageItem.Id); });

            // Details are rebuilt first, which saves any edit in progress, then the toolbar and
            // the tab title. Subscribers are told last, with the selected nodes as a list.
            UpdateTaskDetails();
            UpdateTaskToolbar();
            UpdateTabTitle();

            SelectedNodesChanged?.Invoke(this, new SelectedTaskNodesChangedEventArgs(selectionList));
        }

        public void SelectNode(Guid taskId)
        {
            // Empty ids and tasks that are already selected are skipped, which also stops
            // ChildrenLoaded from reselecting the same task after every batch.
            if (taskId == Guid.Empty || SelectedNodes.Any(x => x.StorageItem.Id == taskId))
            {
                return;
            }

            // When the node is not loaded yet, the id is still stored below, so ChildrenLoaded
            // selects it once the matching batch arrives.
            var nodeToSelect = _tasks.FirstOrDefault(x => x.StorageItem.Id == taskId);
            if (nodeToSelect != null)
            {
                SetSelectedNodes(new List<ITaskNodeViewModel> {nodeToSelect});
            }

            _taskToSelectId = taskId;
            NotifyOfPropertyChange(nameof(SelectedObjectId));
        }

        public void Reconnect(IContextWrapper context)
        {
            // The old search is removed from the old repository before the field is swapped.
            // Initialize then clears the list and searches on the new repository.
            StopFilterSearch();
            _repository = context.GetRepository();
            Initialize();
        }

        public void Clear(bool isClose)
        {
            StopFilterSearch();
            // The page size returns to 1000 and the listed tasks are removed; pinned tasks and the
            // last result ids are kept.
            SearchResultsToLoad = 1000;
            _tasks.Clear();
        }

        public void SetIsActive(bool isActive)
        {
            _isActive = isActive;
            TaskDetailsViewModel?.SetIsActive(isActive);
        }

        public void ShowTask(Guid taskToShowId)
        {
            // Loads the task asynchronously. The callback uses only the first returned object and
            // pins it once, subscribing to its property changes so that a state change reloads the
            // list.
            var objectLoader = new ObjectsLoader(_repository, _viewModelContext.ConnectionListener, _viewModelContext.DialogService.UiThreadDispatcher);
            objectLoader.Load(new[] { taskToShowId }, loaded =>
            {
                var objToShow = loaded.First();

                bool taskWasShownEalier = _tasksToShow.ContainsKey(objToShow.Id);
                if (!taskWasShownEalier)
                {
                    var taskNode = new TaskNodeViewModel(objToShow, _repository, _viewModelContext.ConnectionListener, this, _viewModelContext.DialogService.UiThreadDispatcher);
                    _tasksToShow.Add(objToShow.Id, taskNode);

                    taskNode.PropertyChanged += OnPinnedTaskStateChanged;
                }

                _taskToSelectId = taskToShowId;

                // A task that is already in the list is simply selected.
                var shownTask = _tasks.FirstOrDefault(x => x.StorageItem.Id == objToShow.Id);
                if (shownTask != null)
                {
                    SelectNode(_taskToSelectId);
                    return;
                }

                var showTaskNode = _tasksToShow[objToShow.Id];
                // Otherwise the filter that matches its state decides. On the current filter, a
                // new pin needs ReloadChildren to merge it in, while a pin known before is just
                // selected. On another filter, the filter is switched at application idle
                // priority.
                var filter = GetFilterToShowTask(showTaskNode);
                if (filter == TaskFiltersViewModel.SelectedFilter)
                {
                    if (taskWasShownEalier)
                    {
                        SelectNode(_taskToSelectId);
                    }
                    else
                    {
                        ReloadChildren();
                    }
                }
                else
                {
                    Application.Current.Dispatcher.RunAsync(() =>
                    {
                        TaskFiltersViewModel.SelectedFilter = filter;
                    }, DispatcherPriority.ApplicationIdle);
                }
            }, null);
        }

        public void UpdateTaskDetails()
        {
            // An edit in progress is saved before the details view model is replaced or cleared.
            if (TaskDetailsViewModel != null && TaskDetailsViewModel.IsEditMode)
            {
                TaskDetailsViewModel.SaveChanges();
            }

            if (!SelectedNodes.Any())
            {
                TaskDetailsViewModel = null;
                return;
            }

            InitializeViewModel();
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // The default sort is DateOfAssignment descending; no default group is given.
            defaultValuesByName[nameof(SortState)] = new SortStateS("DateOfAssignment", ListSortDirection.Descending);
        }

        private void Initialize()
        {
            _isInitialized = false;
            Clear(false);

            // A new filters view model is created on each initialize, wired to TaskFilterSelected.
            TaskFiltersViewModel = new TaskFiltersViewModel(TaskFilterSelected);

            // Restore runs while _isInitialized is false. The calls that follow then apply the
            // restored group and sort once and start the first search.
            SettingsSerializer.Current.Restore(this);
            _isInitialized = true;
            UpdateTaskToolbar();
            ApplyGroupAndSort();
            Search();
        }

        private void TaskFilterSelected(SearchKind searchKind)
        {
            // The searchKind argument is not read; Search takes the filter from
            // TaskFiltersViewModel.SelectedFilter.
            SearchResultsToLoad = 1000;
            Search();
        }

        private void UpdateTabTitle()
        {
            var selectedNode = SelectedNodes.FirstOrDefault();
            var title = LocalizationResources.Tasks;
            if (selectedNode != null)
            {
                title = selectedNode.Title;
            }

            _titleChangeProvider.ChangeTitle(Theme.Icons.Instance.TasksIcon, title, string.Empty);
        }

        private void OnPinnedTaskStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes matter, because state decides which filter a pinned task belongs
            // to.
            if (e.PropertyName == nameof(TaskNodeViewModel.State))
            {
                ReloadChildren();
            }
        }

        private void Search(ISearchExpression searchExpression)
        {
            // Empty or incomplete expressions are ignored; a usable one switches the filter to
            // Custom before searching.
            if (searchExpression.IsEmpty || searchExpression.IsIncomplete)
            {
                return;
            }

            TaskFiltersViewModel.SelectedFilter = SearchKind.Custom;
            var searchRequest = SearchExpressionConverter.GetSearchRequest(searchExpression);
            Search(searchRequest);
        }

        private bool CanSearch(ISearchExpression expression)
        {
            return expression != null && expression.IsValid;
        }

        private void Search(string searchString = null)
        {
            if (!_isInitialized)
            {
                return;
            }

            // Only one repository search lives at a time: the previous one is removed before a new
            // definition with a fresh id is registered.
            if (_filterSearchDefinitionId != null)
            {
                StopFilterSearch();
            }
            IsLoading = true;
            // Results are requested newest first by creation time and capped at
            // _searchResultsToLoad.
            var d = new DSearchDefinition
            {
                Id = Guid.NewGuid(),
                Request =
                {
                    SearchKind = TaskFiltersViewModel.SelectedFilter,
                    SearchString = searchString ?? string.Empty,
                    MaxResults = _searchResultsToLoad,
                    SortDefinitions = { new DSortDefinition() { FieldName = "DObject.Created", Ascending = false } }
                }
            };
            // The id is stored before AddSearch so that UpdateSearchResult accepts results for
            // this definition.
            _filterSearchDefinitionId = d.Id;
            _repository.AddSearch(d, this);
        }

        private void StopFilterSearch()
        {
            if (_filterSearchDefinitionId == null)
            {
                return;
            }

            _repository.RemoveSearch(_filterSearchDefinitionId.Value);
            _filterSearchDefinitionId = null;
        }

        private void ReloadChildren()
        {
            if (_searchResult == null)
            {
                return;
            }

            // Pinned tasks whose state maps to the current filter are added to the search ids.
            // Example: shown {A,B}, results {B,C}, pinned {D}, C still loading; A is removed and
            // only D is requested.
            var pinnedTasks = _tasksToShow.Where(x => GetFilterToShowTask(x.Value) == TaskFiltersViewModel.SelectedFilter)
                                          .Select(x => x.Value.StorageItem.Id)
                                          .ToList();

            var actualIds = new HashSet<Guid>(_searchResult);
            actualIds.UnionWith(pinnedTasks);

            var shownTaskIds = new HashSet<Guid>(_tasks.Select(t => t.StorageItem.Id));

            var deleted = new HashSet<Guid>(shownTaskIds.Except(actualIds));
            // Ids that are already loading are left out, so overlapping reloads do not request
            // them twice.
            var idsToLoad = actualIds.Except(shownTaskIds).Except(_loadingIds).ToList();

            _tasks.RemoveRange(_tasks.Where(x => deleted.Contains(x.StorageItem.Id)).ToList());

            if (idsToLoad.Count > 0)
            {
                IsLoading = true;
                _loadingIds.UnionWith(idsToLoad);
                new ObjectsLoader(_repository, _viewModelContext.ConnectionListener, _viewModelContext.DialogService.UiThreadDispatcher).Load(
                    idsToLoad, ChildrenLoaded);

                return;
            }

            // Nothing is left to load, so the loading state ends here; when a load was started,
            // ChildrenLoaded clears it instead.
            IsLoading = false;
        }

        private void ChildrenLoaded(IEnumerable<IObject> objects)
        {
            var objList = objects as IList<IObject> ?? objects.ToList();
            // Loaded ids leave _loadingIds first, including objects that turn out not to be tasks.
            _loadingIds.ExceptWith(objList.Select(x => x.Id));

            var currentTasks = new HashSet<Guid>(_tasks.Select(x => x.StorageItem.Id));
            // Non-task objects and ids added in the meantime are skipped. Each new node gets the
            // repository, the connection listener and the UI dispatcher.
            var rangeToAdd = objList.Where(x => x.IsTask() && !currentTasks.Contains(x.Id))
                                    .Select(x => new TaskNodeViewModel(x, _repository, _viewModelContext.ConnectionListener, this, _viewModelContext.DialogService.UiThreadDispatcher))
                                    .ToList();

            if (!rangeToAdd.Any())
            {
                return;
            }

            _tasks.AddRange(rangeToAdd);
            IsLoading = false;
            // Applies a selection that was requested before its node existed.
            SelectNode(_taskToSelectId);
        }

        private void SelectVersion(TaskVersion taskVersion)
        {
            // Rebuilds the details for the current selection, in version mode when the chosen
            // version is not the actual one.
            var taskDetailsViewModel = new TaskDetailsViewModel(_viewModelContext, GetTasksToShowDetails().ToArray(), !taskVersion.IsActual);
            TaskDetailsViewModel = taskDetailsViewModel;
        }

        // определение в какую вкладку таск в зависимости от его состояния 
        private SearchKind GetFilterToShowTask(TaskNodeViewModel task)
        {
            // Auditor membership wins over state: if any of the current person's positions is
            // among the task's auditors, the task goes to InControl whatever its state.
            if (_repository.CurrentPerson().Positions.Any(position => task.Auditors.Exists(p => p.Id == position)))
                return SearchKind.InControl;


            // Assigned, InProgress and OnValidation all map to Work; Delegated and any unlisted
            // state map to Incoming.
            switch (task.State)
            {
                case State.Assigned:
                    return SearchKind.Work;
                case State.InProgress:
                    return SearchKind.Work;
                case State.OnValidation:
                    return SearchKind.Work;
                case State.Completed:
                    return SearchKind.Completed;
                case State.Revoked:
                    return SearchKind.Canceled;
                case State.Delegated:
                    return SearchKind.Incoming;
                default:
                    return SearchKind.Incoming;
            }
        }

        private void ShowTaskTemplatesManagementView()
        {
            // Opens the template manager as a dialog with no starting folder.
            var viewModel = new TaskTemplatesManagementViewModel(_viewModelContext, (TasksNext.TemplateFolder)null);
            _viewModelContext.DialogService.ShowDialog(viewModel);
        }

        private void InitializeViewModel()
        {
            bool isVersionSelected = IsSelectedNodesContainVersion();
            // Details are built from the selected nodes, in version mode when any of them shows a
            // version.
            var viewModel = new TaskDetailsViewModel(_viewModelContext, GetTasksToShowDetails().ToArray(), isVersionSelected);
            TaskDetailsViewModel = viewModel;
        }

        private IEnumerable<ITask> GetTasksToShowDetails()
        {
            var tasks = new List<ITask>();
            foreach (var taskNode in SelectedNodes.OfType<TaskNodeViewModel>())
            {
                // A selected version in the node's version list takes priority over the stored
                // item.
                var taskToShow = taskNode.TaskVersionsViewModel?.SelectedVersion != null
                    ? taskNode.TaskVersionsViewModel.SelectedVersion.Task
                    : taskNode.StorageItem.ToTask();
                tasks.Add(taskToShow);
            }

            return tasks;
        }

        //Загрузка еще 1000 записей
        private void LoadMoreTasks()
        {
            // Example: one call raises the request to 2000 results; ReloadChildren then keeps the
            // tasks already shown and loads only the new ids.
            if (!CanLoadMoreTasks)
            {
                return;
            }

            CanLoadMoreTasks = false;
            SearchResultsToLoad += 1000;
            Search();
        }

        private bool IsSelectedNodesContainVersion()
        {
            // True if any task shown in the details is a version rather than the stored item.
            return GetTasksToShowDetails().Any(task => task.IsVersion);
        }

        private void ApplyGroupAndSort()
        {
            // Skipped until Initialize finishes; Initialize calls it once settings are restored.
            if (!_isInitialized)
            {
                return;
            }

            // Comparers run in the order added: the group property ascending first, so groups stay
            // together, then the chosen sort.
            var compare = new AggregateComparer();

            if (!string.IsNullOrEmpty(GroupState?.PropertyName))
            {
                var propertyName = GroupState.PropertyName;

                IComparer comparer = CollectionViewSourceExtensions.GetComparer<TaskNodeViewModel>(GroupState.PropertyName, ListSortDirection.Ascending);
                compare.Add(comparer);

                IValueConverter converter = null;
                // Date fields are grouped into ranges. Tags has its own converter, and if both
                // apply, the Tags converter wins because it is set last.
                if (GroupState.IsDateTimeField)
                {
                    converter = new DatesRangeGroupConverter();
                }
                if (propertyName == nameof(TaskNodeViewModel.Tags))
                {
                    converter = new TagsGroupConverter();
                }

                _tasksViewSource.SetGroup<TaskNodeViewModel>(propertyName, converter);
            }
            else
            {
                _tasksViewSource.GroupDescriptions.Clear();
            }

            if (!string.IsNullOrEmpty(SortState?.PropertyName))
            {
                var propertyName = SortState.PropertyName;
                var comparer = CollectionViewSourceExtensions.GetComparer<TaskNodeViewModel>(propertyName, SortState.SortDirection);
                compare.Add(comparer);
            }

            ((ListCollectionView)_tasksViewSource.View).CustomSort = compare.IsEmpty ? null : compare;

            // The toolbar is rebuilt after each group or sort change.
            UpdateTaskToolbar();
        }
    }
}
