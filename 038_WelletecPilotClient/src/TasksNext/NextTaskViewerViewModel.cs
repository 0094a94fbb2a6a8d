/*
 * Builds the task list on top of a server search: the selected filter's search string is sent with
 * the chosen sort and a result limit, and every result update keeps the nodes still found, drops
 * the others and loads the rest in batches. Each search gets a fresh id, so callbacks from a
 * replaced search are ignored. A change of filter, grouping, sort or a display option clears the
 * list and searches again; the options are saved as settings. The single selected task drives the
 * details pane, and a task named before it loaded is selected once its node arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.TaskDetails;
using Welletec.Pilot.Client.TasksNext.TaskGroupings;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using INextTaskTreeNode = Welletec.Pilot.ClientCore.INextTaskTreeNode;
using SearchKind = Welletec.Pilot.DataClasses.SearchKind;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// The task list of the tasks tab and of the task picking dialog: the tasks the selected
    /// filter finds on the server (at most the given number of results), sorted and grouped as
    /// chosen, with the selected task's details beside the list.
    /// </summary>
    class NextTaskViewerViewModel : NextTasksListViewModelBase, INextTaskViewerViewModel, ISearchListener, ISupportSettingsSerialization, IDisposable
    {
        private readonly ITitleChangeProvider _titleChangeProvider;
        private readonly ITaskNodeFactory _nodeFactory;
        /// <summary>
        /// The largest number of results one search asks for.
        /// </summary>
        private readonly int _searchResultsToLoad;
        private readonly NextTaskFiltersViewModel _filtersViewModel;
        private readonly NextTaskGroupingsViewModel _groupingsViewModel;
        /// <summary>
        /// Ids sent to the objects loader whose callback has not arrived yet; results that arrive
        /// in the meantime do not request them again.
        /// </summary>
        private readonly HashSet<Guid> _loadingIds = new HashSet<Guid>();

        private readonly DelegateCommand<object> _onTaskDoubleClickCommand;
        private readonly DelegateCommand<SortStateS> _sortCommand;
        private readonly DelegateCommand<INextTaskGroupingItem> _groupCommand;
        private readonly DelegateCommand _showCompletedCommand;
        private readonly DelegateCommand _showRevokedCommand;
        private readonly DelegateCommand _showTaskGroupingsCollapsedCommand;
        private readonly DelegateCommand _showWorkflowsCollapsedCommand;
        private readonly DelegateCommand _showSubtasksCollapsedCommand;
        private readonly DelegateCommand _toggleTasksGroupingByWorkflowsAndStagesCommand;
        private readonly DelegateCommand _showTaskTemplatesManagementViewCommand;

        /// <summary>
        /// Id of the search currently registered with the repository, or null when none is;
        /// callbacks for any other id are ignored.
        /// </summary>
        private Guid? _searchDefinitionId;
        private NextTaskDetailsViewModel _taskDetailsViewModel;
        private bool _showSubtasksCollapsed;
        private bool _isActive;
        /// <summary>
        /// Set once by Dispose; late search and load callbacks check it and do nothing.
        /// </summary>
        private bool _disposed;

        public event EventHandler<NextSelectedTaskNodesChangedEventArgs> SelectedNodesChanged;

        public NextTaskViewerViewModel(IViewModelContext viewModelContext, IDocumentSigner documentSigner,
            ITitleChangeProvider titleChangeProvider, ITaskNodeFactory nodeFactory, int searchResultsToLoad)
            : base(viewModelContext, (IMultiSelectManager)documentSigner)
        {
            _titleChangeProvider = titleChangeProvider ?? throw new ArgumentNullException(nameof(titleChangeProvider));
            _nodeFactory = nodeFactory ?? throw new ArgumentNullException(nameof(nodeFactory));
            _searchResultsToLoad = searchResultsToLoad;

            // The settings names carry SerializationId, so another kind of task list keeps its own
            // filter and grouping settings; for the tasks tab the null id adds nothing, so the
            // name is just "NextTaskFiltersViewModel".
            _filtersViewModel = new NextTaskFiltersViewModel(
                viewModelContext.Context,
                viewModelContext.DialogService,
                settingsName: "NextTaskFiltersViewModel" + SerializationId,
                fallbackFilterCaption: Resources.TaskFilterAllCaption);
            _groupingsViewModel = new NextTaskGroupingsViewModel(
                viewModelContext.Context,
                viewModelContext.DialogService,
                new TaskGroupingSettings(viewModelContext.DialogService, viewModelContext.Context),
                uniqueName: "NextTaskGroupingsViewModel" + SerializationId);

            // The saved settings are restored before the commands are built and before the first
            // search, so that search already uses the saved sort, filter and grouping.
            SettingsSerializer.Current.Restore(this);
            SettingsSerializer.Current.Restore(_filtersViewModel);
            SettingsSerializer.Current.Restore(_groupingsViewModel);

            // Double-click edits only when exactly one task is selected, since the details pane
            // exists only then.
            _onTaskDoubleClickCommand = new DelegateCommand<object>(_ => TaskDetailsViewModel?.GoToEditMode(), _ => SelectedTasks.Count == 1);
            _sortCommand = new DelegateCommand<SortStateS>(OnSortStateChange);
            // Choosing the grouping that is already selected passes null, so a second click on it
            // turns grouping off.
            _groupCommand = new DelegateCommand<INextTaskGroupingItem>(
                grouping => _groupingsViewModel.SetGroupingItem(grouping != _groupingsViewModel.SelectedTaskGroupingItem ? grouping : null));
            // Each display toggle flips its flag, saves the settings and rebuilds the list with
            // the new value.
            _showCompletedCommand = new DelegateCommand(() => ToggleAndReload(() => IsHidingCompletedChildren = !IsHidingCompletedChildren));
            _showRevokedCommand = new DelegateCommand(() => ToggleAndReload(() => IsHidingRevokedChildren = !IsHidingRevokedChildren));
            _showTaskGroupingsCollapsedCommand = new DelegateCommand(() => ToggleAndReload(() => ShowTaskGroupingsCollapsed = !ShowTaskGroupingsCollapsed));
            _showWorkflowsCollapsedCommand = new DelegateCommand(() => ToggleAndReload(() => _showTaskGroupingsCollapsed = !_showTaskGroupingsCollapsed));
            _showSubtasksCollapsedCommand = new DelegateCommand(() => ToggleAndReload(() => ShowSubtasksCollapsed = !ShowSubtasksCollapsed));
            _toggleTasksGroupingByWorkflowsAndStagesCommand = new DelegateCommand(() => ToggleAndReload(() => GroupByWorkflowsAndStages = !GroupByWorkflowsAndStages));
            _showTaskTemplatesManagementViewCommand = new DelegateCommand(
                () => _viewModelContext.DialogService.ShowDialog(new TaskTemplatesManagementViewModel(_viewModelContext, (TemplateFolder)null)))
            {
                Caption = Resources.TaskTemplates,
                Icon = Icons.Instance.TaskTemplatesManagementIcon
            };

            _titleChangeProvider.ChangeTitle(Icons.Instance.TasksIcon, Resources.NextTasks, string.Empty);

            // The handlers are attached only after the restore, so they receive only later changes
            // of filter or grouping.
            _filtersViewModel.SelectedFilterChanged += OnSelectedFilterChanged;
            _groupingsViewModel.SelectedGroupingChanged += OnSelectedGroupingChanged;
            // Group descriptions are set before the first search, so the first nodes are grouped
            // as the restored grouping says.
            UpdateGroupDescriptions();
            Search();
        }

        #region properties

        /// <summary>
        /// The picking dialog's viewer shows no detail pane.
        /// </summary>
        public virtual bool IsTaskDetailViewModelAvailable => true;

        /// <summary>
        /// Keeps the settings of one kind of task list apart from another's; null for the tasks tab.
        /// </summary>
        public virtual string SerializationId => null;

        public NextTaskFiltersViewModel FiltersViewModel => _filtersViewModel;

        /// <summary>
        /// Search results reach the list on the UI thread.
        /// </summary>
        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public NextTaskDetailsViewModel TaskDetailsViewModel
        {
            get => _taskDetailsViewModel;
            private set
            {
                // The previous details are disposed whenever they are replaced, including when the
                // new value is null.
                _taskDetailsViewModel?.Dispose();
                // When details are unavailable, the property stays null whatever is assigned.
                _taskDetailsViewModel = IsTaskDetailViewModelAvailable ? value : null;
                NotifyOfPropertyChange(nameof(TaskDetailsViewModel));
            }
        }

        public ObservableCollection<object> ToolbarItems { get; private set; }

        public ITaskGroupingsController TaskGroupingsController => _groupingsViewModel;

        public bool IsGroupingEnabled => _groupingsViewModel.SelectedTaskGroupingItem != null;

        public IExtensionsObserver ExtensionsObserver => _viewModelContext.ExtensionsObserver;

        public bool CanCreateNewTask => true;

        [SerializableSetting(StoreKind.Global, Version = 2)]
        public SortStateS SortState
        {
            get => _sortState;
            // Stored without a change notification; OnSortStateChange saves and reloads after
            // setting it.
            set => _sortState = value;
        }

        /// <summary>
        /// The sort a filter defines: none here, a filter's request (Search.Tools.SearchRequest)
        /// carries only its search strings, so the list sorts by SortState.
        /// </summary>
        public SortStateS FilterSortState => null;

        public GroupStateS GroupState { get; set; }

        [SerializableSetting(StoreKind.Global)]
        public override bool IsHidingRevokedChildren
        {
            get => base.IsHidingRevokedChildren;
            set => base.IsHidingRevokedChildren = value;
        }

        [SerializableSetting(StoreKind.Global)]
        public override bool IsHidingCompletedChildren
        {
            get => base.IsHidingCompletedChildren;
            set => base.IsHidingCompletedChildren = value;
        }

        [SerializableSetting(StoreKind.Global)]
        public override bool ShowTaskGroupingsCollapsed
        {
            get => base.ShowTaskGroupingsCollapsed;
            set => base.ShowTaskGroupingsCollapsed = value;
        }

        [SerializableSetting(StoreKind.Global)]
        public override bool GroupByWorkflowsAndStages
        {
            get => base.GroupByWorkflowsAndStages;
            set => base.GroupByWorkflowsAndStages = value;
        }

        [SerializableSetting(StoreKind.Global)]
        public bool ShowSubtasksCollapsed
        {
            get => _showSubtasksCollapsed;
            set
            {
                _showSubtasksCollapsed = value;
                NotifyOfPropertyChange(nameof(ShowSubtasksCollapsed));
            }
        }

        #endregion

        #region commands

        public override ICommand OnTaskDoubleClickCommand => _onTaskDoubleClickCommand;
        public ICommand SortCommand => _sortCommand;
        public ICommand GroupCommand => _groupCommand;
        public ICommand ShowTaskGroupingsEditorCommand => _groupingsViewModel.ShowEditGroupingsDialog;
        public ICommand ShowTaskTemplatesManagementViewCommand => _showTaskTemplatesManagementViewCommand;
        public ICommand ShowCompletedCommand => _showCompletedCommand;
        public ICommand ShowRevokedCommand => _showRevokedCommand;
        public ICommand ShowTaskGroupingsCollapsedCommand => _showTaskGroupingsCollapsedCommand;
        public ICommand ShowWorkflowsCollapsedCommand => _showWorkflowsCollapsedCommand;
        public ICommand ShowSubtasksCollapsedCommand => _showSubtasksCollapsedCommand;
        public ICommand ToggleTasksGroupingByWorkflowsAndStagesCommand => _toggleTasksGroupingByWorkflowsAndStagesCommand;

        #endregion

        public void SetIsActive(bool isActive)
        {
            // The title is set again only on activation, when the tab comes to the front.
            _isActive = isActive;
            if (isActive)
                _titleChangeProvider.ChangeTitle(Icons.Instance.TasksIcon, Resources.NextTasks, string.Empty);
        }

        public override void SetSelectedNodes(IList selection)
        {
            base.SetSelectedNodes(selection);
            // Listeners get the selection as it is after the base class has applied it.
            SelectedNodesChanged?.Invoke(this, new NextSelectedTaskNodesChangedEventArgs(SelectedTasks));
        }

        /// <summary>
        /// The details pane follows the single selected task; none for no or several tasks.
        /// </summary>
        public override void UpdateTaskDetails()
        {
            var selected = SelectedTasks;
            // Example: selecting two tasks gives null here, so the pane is cleared; selecting one
            // gives its storage item.
            var task = selected.Count == 1 ? selected[0].StorageItem : null;
            // The same task, or no task with no details shown, keeps the existing details instead
            // of building them again.
            if (task?.Id == _taskDetailsViewModel?.SelectedTaskObject.Id)
                return;

            TaskDetailsViewModel = task != null && IsTaskDetailViewModelAvailable
                ? new NextTaskDetailsViewModel(_viewModelContext, task, false, this)
                : null;
        }

        public override void UpdateTaskToolbar()
        {
            // A new collection is built and then announced, so the bound toolbar takes the whole
            // new set of items at once.
            ToolbarItems = new ObservableCollection<object>();
            NextTaskViewerToolbarFiller.Fill(new ToolbarBuilder(ToolbarItems), this);
            NotifyOfPropertyChange(nameof(ToolbarItems));
        }

        /// <summary>
        /// Shows the tasks of the filter with this caption (the filter shown by a navigation).
        /// </summary>
        public bool ShowFilter(string caption)
        {
            // The first filter whose caption matches exactly is used; false when there is none.
            var filter = _filtersViewModel.Filters.FirstOrDefault(x => x.Caption == caption);
            if (filter == null)
                return false;

            // The reload follows through OnSelectedFilterChanged when this assignment raises
            // SelectedFilterChanged.
            _filtersViewModel.SelectedFilter = filter;
            return true;
        }

        /// <summary>
        /// The task is selected as soon as the list holds its node.
        /// </summary>
        public void SelectWhenLoaded(Guid taskId)
        {
            // TasksLoaded selects this id after each batch of loaded tasks and clears it once the
            // selection succeeds.
            _taskToSelectId = taskId;
        }

        /// <summary>
        /// Runs the selected filter's search again (after a reconnect or an org unit change).
        /// </summary>
        public void Reload()
        {
            // The list is emptied first, so nodes of the old search do not stay beside the new
            // results.
            ClearTasksList();
            Search();
        }

        #region search

        private void Search()
        {
            // The previous search is removed first, so at most one search is registered at a time.
            StopSearch();
            var filter = _filtersViewModel.SelectedFilter;
            var request = filter?.SearchRequest;
            // With no filter or an empty search string no search is registered, and the list stays
            // empty and not loading.
            if (request == null || string.IsNullOrEmpty(request.SearchString))
            {
                ClearTasksList();
                IsLoading = false;
                return;
            }

            // Grouping comparers come first and the sort comparers after them, so tasks are
            // ordered within their groups.
            var sortDefinitions = GetSortDefinitions();
            var comparers = new List<NextTaskSortingComparer>();
            var grouping = _groupingsViewModel.SelectedTaskGroupingItem;
            if (grouping != null)
                comparers.AddRange(NextTaskGroupingBuilder.CreateComparers(grouping, _sortFieldMapper, GetPeopleByPositions, GetUserStates));
            // Only the last sort definition may fall back to comparing by a second field; with two
            // definitions, only index 1 passes true.
            comparers.AddRange(sortDefinitions.Select((definition, index) => new NextTaskSortingComparer(
                _sortFieldMapper,
                new SortStateS(definition.FieldName, definition.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending),
                GetPeopleByPositions,
                GetUserStates,
                definition.ComparerType,
                enableComparisonBySecondField: index == sortDefinitions.Count - 1)));
            _tasks.SetSortComparers(comparers);

            IsLoading = true;
            // A fresh id marks this search, so results for any earlier one fail the id check.
            var definitionId = Guid.NewGuid();
            _searchDefinitionId = definitionId;
            // The search uses the filter's string, at most _searchResultsToLoad results and the
            // same sort definitions as the local comparers.
            Repository.AddSearch(new DSearchDefinition(definitionId, new DSearchRequest(
                    request.SearchString, SearchKind.Custom, _searchResultsToLoad, sortDefinitions.ToList(), null, null)),
                this);
        }

        private void StopSearch()
        {
            if (_searchDefinitionId == null)
                return;

            // The id is cleared after removal, so a second call does nothing.
            Repository.RemoveSearch(_searchDefinitionId.Value);
            _searchDefinitionId = null;
        }

        /// <summary>
        /// Keeps the nodes of the tasks found, drops the others and loads the new ones.
        /// </summary>
        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
        {
            // Results after Dispose, or for a search that has since been replaced, are dropped.
            if (_disposed || searchDefinitionId != _searchDefinitionId)
                return;

            // A null result counts as empty, so every node becomes stale and is removed.
            var foundIds = new HashSet<Guid>(found ?? Enumerable.Empty<Guid>());
            var stale = _tasks.Where(x => !foundIds.Contains(x.StorageItem.Id)).ToList();
            // The selection loses the stale nodes before they are disposed, so
            // SelectedNodesChanged never lists disposed nodes.
            if (stale.Any(x => x.IsSelected))
                SetSelectedNodes(SelectedTasks.Where(x => !stale.Contains(x)).ToList());
            foreach (var node in stale)
            {
                node.Dispose();
                _tasks.Remove(node);
            }

            var shownIds = new HashSet<Guid>(_tasks.Select(x => x.StorageItem.Id));
            // Ids already shown or already in a pending load are skipped, so a repeated update
            // does not load a task twice.
            var idsToLoad = foundIds.Where(x => !shownIds.Contains(x) && !_loadingIds.Contains(x)).ToList();
            if (idsToLoad.Count == 0)
            {
                // Nothing new to load, yet loading still shows while an earlier batch is pending.
                IsLoading = _loadingIds.Count > 0;
                UpdateTaskToolbar();
                return;
            }

            // The ids are marked before the load starts, so an update arriving before the callback
            // skips them.
            _loadingIds.UnionWith(idsToLoad);
            // The callback carries this search's id, so TasksLoaded can tell whether the search
            // was replaced meanwhile.
            new ObjectsLoader(Repository, _viewModelContext.ConnectionListener, _viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.High)
                .Load(idsToLoad, objects => TasksLoaded(searchDefinitionId, objects));
        }

        private void TasksLoaded(Guid searchDefinitionId, IEnumerable<IObject> objects)
        {
            var loaded = objects.ToList();
            // The ids are released before the staleness check, so a replaced search leaves no id
            // marked and a later search can load it again.
            _loadingIds.ExceptWith(loaded.Select(x => x.Id));
            if (_disposed || searchDefinitionId != _searchDefinitionId)
                return;

            var shownIds = new HashSet<Guid>(_tasks.Select(x => x.StorageItem.Id));
            // Only objects that loaded fully, are tasks of this kind and are not already shown get
            // a node; a task shown through another batch is not added twice.
            foreach (var task in loaded.Where(x => x.DataState == DataState.Loaded && x.IsNextTask() && !shownIds.Contains(x.Id)))
                _tasks.Add(_nodeFactory.CreateNode(task, this, _filtersViewModel));

            IsLoading = _loadingIds.Count > 0;
            // A pending selection is cleared only once its node exists; otherwise it waits for the
            // next batch.
            if (SelectNode(_taskToSelectId))
                _taskToSelectId = Guid.Empty;
            UpdateTaskToolbar();
        }

        /// <summary>
        /// The saved sort or the default, with the creation date as tie-breaker in the same
        /// direction.
        /// </summary>
        private IReadOnlyList<DSortDefinition> GetSortDefinitions()
        {
            // Example: with a saved sort on field F descending, the result is F descending, then
            // DObject.Created descending; a sort on DObject.Created itself gives one definition
            // only.
            var sortState = SortState ?? DefaultSortingState;
            var isAscending = sortState.SortDirection == ListSortDirection.Ascending;
            var result = new List<DSortDefinition> { new DSortDefinition { FieldName = sortState.PropertyName, Ascending = isAscending } };
            if (sortState.PropertyName != "DObject.Created")
                result.Add(new DSortDefinition { FieldName = "DObject.Created", Ascending = isAscending });
            return result;
        }

        private void OnSortStateChange(SortStateS sortState)
        {
            // A null sort state is ignored, leaving the current sort and list unchanged.
            if (sortState == null)
                return;

            SortState = sortState;
            // The new sort is saved before the reload, so the search and the settings agree.
            SettingsSerializer.Current.Save(this);
            Reload();
        }

        private void OnSelectedFilterChanged(object sender, EventArgs e)
        {
            Reload();
        }

        private void OnSelectedGroupingChanged(object sender, EventArgs e)
        {
            // The saved expanded states are cleared because they belong to the groups of the old
            // grouping.
            TaskGroupingsExpandedStateManager.ClearStates();
            UpdateGroupDescriptions();
            Reload();
        }

        private void UpdateGroupDescriptions()
        {
            GroupDescriptions.Clear();
            var grouping = _groupingsViewModel.SelectedTaskGroupingItem;
            if (grouping == null)
                return;

            var addedFields = new HashSet<string>();
            foreach (var level in grouping.Levels)
            {
                // Levels with the same Lucene field name add one group description only; a second
                // level on an already used field is skipped.
                if (addedFields.Add(level.GroupingField.LuceneName))
                    GroupDescriptions.Add(NextTaskGroupingBuilder.CreateGroupDescription(level, Repository, GetUserStates));
            }
        }

        private IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            // Provides the user states from the repository's metadata to the grouping and sorting
            // comparers.
            return UserStateByIdsCache.GetUserStates(Repository.GetMetadata());
        }

        /// <summary>
        /// A display option changed: saved, and the list built again with it.
        /// </summary>
        private void ToggleAndReload(Action toggle)
        {
            // Toggle, save, reload, then rebuild the toolbar so its items show the new value.
            toggle();
            SettingsSerializer.Current.Save(this);
            Reload();
            UpdateTaskToolbar();
        }

        #endregion

        #region ISupportSettingsSerialization

        /// <summary>
        /// The same SerializationId suffix keeps the viewer's own settings apart per kind of list.
        /// </summary>
        string ISupportSettingsSerialization.UniqueName => "NextTaskViewerViewModel" + SerializationId;

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Without a saved sort, SortState is restored as DefaultSortingState.
            defaultValuesByName["SortState"] = DefaultSortingState;
        }

        public bool Convert(ref object value, int version)
        {
            // No stored value is ever converted, whatever its version.
            return false;
        }

        #endregion

        public void Dispose()
        {
            // Calling Dispose more than once does nothing after the first time.
            if (_disposed)
                return;

            // The flag is set first, so load or search callbacks arriving during or after disposal
            // are ignored.
            _disposed = true;
            StopSearch();
            _filtersViewModel.SelectedFilterChanged -= OnSelectedFilterChanged;
            _groupingsViewModel.SelectedGroupingChanged -= OnSelectedGroupingChanged;
            // Assigning null disposes the current details through the property setter.
            TaskDetailsViewModel = null;
            ClearTasksList();
        }
    }
}
