/*
 * Shows the tasks linked to one document object through its Task relations as a tree list that is
 * filtered, sorted and optionally grouped, and keeps that list current as the repository changes.
 * The constructor first restores saved settings for itself, its filter model and its grouping
 * model. It then builds the commands, calls ReloadTasks and subscribes to the document.
 * ReloadTasks collects the linked task ids, subscribes to them and loads them asynchronously into
 * _linkedTasks, then calls ApplySelectedFilter, which matches them against the selected filter and
 * syncs the tree nodes. Filter, grouping and sort changes all end in a rebuilding
 * ApplySelectedFilter, while repository notifications restart ReloadTasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.Client.TasksNext.TaskGroupings;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.PluginLoader.ClientHost.TabsExtension;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView
{
    /// <summary>
    /// Списки задач документов 
    /// </summary>
    class LinkedNextTasksViewModel : NextTasksListViewModelBase, ISupportSettingsSerialization, IObjectsListener, ILinkedTab, INextTaskViewerViewModel
    {
        /// <summary>
        /// The document node whose relations define which tasks are listed. It is also subscribed
        /// to for change notifications and is attached to every task or workflow created from this
        /// list.
        /// </summary>
        private readonly IObjectNodeViewModel _objectNodeViewModel;
        /// <summary>
        /// Creates the tree nodes that SyncTasksList adds for newly matching tasks.
        /// </summary>
        private readonly ITaskNodeFactory _nodeFactory;

        /// <summary>
        /// Tasks from the most recent completed load, keyed by id. Only objects that pass
        /// IsNextTask are kept. Filters and task counts are evaluated against this set.
        /// </summary>
        private readonly Dictionary<Guid, IObject> _linkedTasks = new Dictionary<Guid, IObject>();
        /// <summary>
        /// Task ids currently subscribed in the repository. The set is replaced on each reload,
        /// read by Notify to decide whether a change is relevant, and used by Dispose to
        /// unsubscribe.
        /// </summary>
        private readonly HashSet<Guid> _subscribedTasksIds = new HashSet<Guid>();
        /// <summary>
        /// Optional file version. When it is set, only relations for that version's date are used,
        /// and new tasks are allowed only if it is the actual version.
        /// </summary>
        private readonly FileSnapshotViewModel _selectedVersion;

        /// <summary>
        /// True only while the constructor restores settings. During that time SaveSettings does
        /// not write back the values being read, and toolbar updates are skipped.
        /// </summary>
        private readonly bool _isInitializing = true;
        private bool _disposed;

        /// <summary>
        /// Set once a load has finished. Until then ApplySelectedFilter does nothing and
        /// GetFilterTaskCount returns null.
        /// </summary>
        private bool _isLinkedTasksLoaded;
        /// <summary>
        /// Stays false until comparers have been installed for a filter. While false, every
        /// ApplySelectedFilter call rebuilds the list, even when rebuild is false.
        /// </summary>
        private bool _isSortComparersSet;
        /// <summary>
        /// Incremented on each reload so that a load callback can tell whether it is stale. For
        /// example, if reloads 1 and 2 overlap, the callback of load 1 sees the value 2 and drops
        /// its results.
        /// </summary>
        private int _reloadVersion;

        private DelegateCommand<object> _onTaskDoubleClickCommand;
        private DelegateCommand<SortStateS> _sortCommand;
        private DelegateCommand<INextTaskGroupingItem> _groupCommand;

        private readonly NextTaskGroupingsViewModel _groupingsViewModel;
        /// <summary>
        /// A sort the user picked while the selected filter has its own sort criteria. It takes
        /// precedence over the filter's sort, is never saved, and is cleared when the filter
        /// changes.
        /// </summary>
        private SortStateS _filterSortOverride;
        private readonly NextTaskFiltersViewModel _filtersViewModel;

        public LinkedNextTasksViewModel(
            IViewModelContext viewModelContext,
            IMultiSelectManager multiSelectManager,
            IObjectNodeViewModel objectNodeViewModel,
            ITaskNodeFactory nodeFactory,
            FileSnapshotViewModel selectedVersion = null
            ) : base(viewModelContext, multiSelectManager)
        {
            _objectNodeViewModel = objectNodeViewModel ?? throw new ArgumentNullException("objectNodeViewModel");
            _nodeFactory = nodeFactory;
            _selectedVersion = selectedVersion;

            TabId = Guid.Parse("05dde2bb-9175-44c9-8835-899756a4d7fb");

            _filtersViewModel = new NextTaskFiltersViewModel(
                viewModelContext.Context,
                _viewModelContext.DialogService,
                settingsName: "LinkedNextTasksFiltersViewModel",
                fallbackFilterCaption: Resources.TaskFilterAllCaption);
            _groupingsViewModel = new NextTaskGroupingsViewModel(
                viewModelContext.Context,
                _viewModelContext.DialogService,
                new TaskGroupingSettings(_viewModelContext.DialogService, viewModelContext.Context),
                uniqueName: "LinkedTasksGroupingsViewModel");
            // Subscribed before the restore, so a filter restored from settings raises this event.
            // The handler returns early because no tasks are loaded yet, and it skips the toolbar
            // because the list is still initializing.
            _filtersViewModel.SelectedFilterChanged += OnSelectedFilterChanged;
            // The finally block clears the initializing flag even if a restore throws, so later
            // setting changes are still saved.
            try
            {
                SettingsSerializer.Current.Restore(this);
                SettingsSerializer.Current.Restore(_filtersViewModel);
                SettingsSerializer.Current.Restore(_groupingsViewModel);
            }
            finally
            {
                _isInitializing = false;
            }

            // Subscribed only after the restore, so restoring the grouping neither clears expanded
            // states nor rebuilds the list. UpdateGroupDescriptions then applies the restored
            // grouping once.
            _groupingsViewModel.SelectedGroupingChanged += OnSelectedGroupingChanged;
            UpdateGroupDescriptions();
            InitCommands();

            ReloadTasks();

            // The subscription to the document lets Notify reload when the document's relations
            // change.
            Repository.Subscribe(new[] { objectNodeViewModel.RealId }, this);
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _viewModelContext.DialogService.UiThreadDispatcher; }
        }

        public ITaskGroupingsController TaskGroupingsController
        {
            get { return _groupingsViewModel; }
        }

        public ObservableCollection<object> ToolbarItems { get; private set; }

        public override ICommand OnTaskDoubleClickCommand
        {
            get { return _onTaskDoubleClickCommand; }
        }

        public ICommand GroupCommand
        {
            get { return _groupCommand; }
        }

        public ICommand ShowTaskTemplatesManagementViewCommand
        {
            get { return null; }
        }

        public ICommand ShowTaskGroupingsEditorCommand
        {
            get { return _groupingsViewModel.ShowEditGroupingsDialog; }
        }

        public ICommand SortCommand
        {
            get { return _sortCommand; }
        }

        /// <summary>
        /// New tasks can be created when no version is selected or when the selected version is the
        /// actual one.
        /// </summary>
        public bool CanCreateNewTask => _selectedVersion == null || _selectedVersion.IsActual;

        public bool IsGroupingEnabled => _groupingsViewModel.SelectedTaskGroupingItem != null;

        public IExtensionsObserver ExtensionsObserver { get { return _viewModelContext.ExtensionsObserver; } }

        public string Title { get { return Resources.NextTasks; } }

        public override bool AllowCollapseNodes => false;

        public GroupStateS GroupState { get; set; }

        /// <summary>
        /// Returns null when no filter is selected or the filter has no sort criteria. Otherwise it
        /// returns the user override if there is one, else the filter's first criterion. For
        /// example, a filter sorting by a field descending gives SortStateS(field, Descending).
        /// </summary>
        public SortStateS FilterSortState
        {
            get
            {
                var sortCriteria = _filtersViewModel.SelectedFilter;
                var filterSortDefinition = sortCriteria != null
                    ? GetFilterSearchRequest(sortCriteria).SortCriteria?
                        .Select(x => x.ToSortDefinition())
                        .FirstOrDefault()
                    : null;
                if (filterSortDefinition == null)
                    return null;

                return _filterSortOverride ??
                       new SortStateS(filterSortDefinition.FieldName,
                           filterSortDefinition.Ascending
                               ? ListSortDirection.Ascending
                               : ListSortDirection.Descending);
            }
        }

        /// <summary>
        /// Revoked children are never hidden in this list, and assigned values are ignored.
        /// </summary>
        public override bool IsHidingRevokedChildren
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Stored globally. The setter updates the default expanded state of group headers, saves
        /// the settings unless the view model is initializing, and notifies the view.
        /// </summary>
        [SerializableSetting(StoreKind.Global)]
        public override bool ShowTaskGroupingsCollapsed
        {
            get { return _showTaskGroupingsCollapsed; }
            set
            {
                _showTaskGroupingsCollapsed = value;
                TaskGroupingsExpandedStateManager.UpdateDefaultState(!_showTaskGroupingsCollapsed);
                SaveSettings();

                NotifyOfPropertyChange(nameof(ShowTaskGroupingsCollapsed));
                NotifyOfPropertyChange(nameof(TaskGroupingsExpandedStateManager));
            }
        }

        public override bool GroupByWorkflowsAndStages
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Used by GetSortDefinitions only when the selected filter has no sort criteria of its
        /// own. FillDefaultValues provides its default.
        /// </summary>
        [SerializableSetting(StoreKind.Global, Version = 2)]
        public SortStateS SortState
        {
            get
            {
                return _sortState;
            }
            set
            {
                _sortState = value;
            }
        }

        /// <summary>
        /// Counts loaded linked tasks that have a real user state and match the filter. It returns
        /// null before loading finishes, for a null filter, for an invalid expression, or when no
        /// matcher can be created. The toolbar filler calls it to show per-filter counts.
        /// </summary>
        public int? GetFilterTaskCount(INextTaskFilterItem filter)
        {
            if (!_isLinkedTasksLoaded ||
                filter == null ||
                filter.SearchExpression?.IsValid != true)
                return null;

            using (var matcher = NextTaskFilterMatcher.TryCreate(GetFilterSearchRequest(filter)))
            {
                if (matcher == null)
                    return null;

                return GetMatchingTasks(matcher).Count();
            }
        }

        private void OnSelectedFilterChanged(object sender, EventArgs e)
        {
            // Dropping the override lets the newly selected filter's own sort take effect.
            _filterSortOverride = null;
            ApplySelectedFilter(true);
            if (!_isInitializing)
                UpdateTaskToolbar();
        }

        public IList SelectedNodesSet
        {
            // Marks each node selected or not according to the passed list, so a null value
            // deselects every node.
            set
            {
                var selection = value?.OfType<NextTaskTreeNode>().ToList() ?? new List<NextTaskTreeNode>();
                foreach (var node in _tasks)
                    node.IsSelected = selection.Contains(node);

                UpdateTaskToolbar();
            }
        }

        /// <summary>
        /// If the one selected task has left Tasks and the selection becomes empty, its id is
        /// remembered. ApplySelectedFilter can then reselect it when a later load shows it again.
        /// </summary>
        public override void SetSelectedNodes(IList selection)
        {
            var currentSelection = SelectedTasks;

            base.SetSelectedNodes(selection);

            if (SelectedTasks.Count == 0 && currentSelection.Count == 1 && !Tasks.Contains(currentSelection[0]))
                _taskToSelectId = currentSelection[0].StorageItem.Id;
        }

        /// <summary>
        /// Rebuilds the set of linked tasks from scratch. It replaces the subscriptions, clears the
        /// loaded tasks and loads the current ids.
        /// </summary>
        public void ReloadTasks()
        {
            var version = Interlocked.Increment(ref _reloadVersion);
            // Old subscriptions are dropped before the new id set is subscribed, so tasks no
            // longer linked stop raising notifications.
            Repository.Unsubscribe(_subscribedTasksIds.ToList(), this);
            _subscribedTasksIds.Clear();
            _linkedTasks.Clear();
            _isLinkedTasksLoaded = false;

            var taskIds = GetLinkedTasksIds();
            _subscribedTasksIds.UnionWith(taskIds);
            Repository.Subscribe(taskIds, this);

            // With no linked tasks, loading completes at once. The filter is applied synchronously
            // so that SyncTasksList removes any nodes still shown.
            if (!taskIds.Any())
            {
                _isLinkedTasksLoaded = true;
                ApplySelectedFilter();
                return;
            }

            // The loading indicator is shown only when the list is empty, so existing nodes stay
            // visible during a refresh. ApplySelectedFilter clears the indicator.
            if (!_tasks.Any())
                IsLoading = true;

            LoadObjects(taskIds, tasks =>
            {
                // Ignores results of a load that a newer reload has superseded, or that arrive
                // after Dispose.
                if (version != _reloadVersion || _disposed)
                    return;

                foreach (var task in tasks.Where(x => x.IsNextTask()))
                    _linkedTasks[task.Id] = task;

                _isLinkedTasksLoaded = true;
                ApplySelectedFilter();
            });
        }

        /// <summary>
        /// Takes Task relations of the document. A relation with a default VersionId applies to
        /// every version. Any other relation must match the selected version's date, or the actual
        /// snapshot's creation time when no version is selected. Distinct removes tasks linked more
        /// than once.
        /// </summary>
        private List<Guid> GetLinkedTasksIds()
        {
            return _objectNodeViewModel.StorageItem.Relations
                .Where(x => x.Type == RelationType.Task)
                .Where(x =>
                {
                    if (x.VersionId == default(DateTime))
                        return true;

                    var version = _selectedVersion?.DateUtc ?? _objectNodeViewModel.StorageItem.ActualFileSnapshot.Created;
                    return x.VersionId == version;
                })
                .Select(x => x.TargetId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Calls onLoaded exactly once, with the objects that arrived in the Loaded data state. It
        /// calls right away with an empty array when ids is empty, and otherwise when every
        /// requested id has been reported or when the loader's second callback runs.
        /// </summary>
        private void LoadObjects(IReadOnlyCollection<Guid> ids, Action<IReadOnlyCollection<IObject>> onLoaded)
        {
            if (!ids.Any())
            {
                onLoaded(new IObject[0]);
                return;
            }

            var pending = new HashSet<Guid>(ids);
            var loaded = new List<IObject>();
            var isCompleted = false;

            void CompleteIfReady()
            {
                if (isCompleted)
                    return;

                isCompleted = true;
                onLoaded(loaded);
            }

            var loader = new ObjectsLoader(Repository, _viewModelContext.ConnectionListener, Dispatcher, OperationPriority.High);
            loader.Load(ids,
                objects =>
                {
                    foreach (var obj in objects)
                    {
                        // Remove returns false for an id already reported or never requested, so
                        // each id is counted once. Objects that are not Loaded are reported but
                        // left out.
                        if (pending.Remove(obj.Id) && obj.DataState == DataState.Loaded)
                            loaded.Add(obj);
                    }

                    if (!pending.Any())
                        CompleteIfReady();
                },
                () => Dispatcher.BeginInvoke(CompleteIfReady));
        }

        /// <summary>
        /// Matches loaded tasks against the selected filter and updates the nodes. With rebuild, or
        /// before comparers exist, it first clears the list and selection and rebuilds the sort
        /// comparers.
        /// </summary>
        private void ApplySelectedFilter(bool rebuild = false)
        {
            if (!_isLinkedTasksLoaded)
                return;

            IsLoading = false;
            var filter = _filtersViewModel.SelectedFilter;
            var searchRequest = filter != null ? GetFilterSearchRequest(filter) : null;

            List<IObject> matchingTasks;
            if (rebuild || !_isSortComparersSet)
            {
                // The first selected task is remembered so it can be reselected once the list has
                // been refilled.
                if (SelectedTasks.Count > 0)
                    _taskToSelectId = SelectedTasks.First().StorageItem.Id;

                ClearTasksList();
                if (SelectedTasks.Count > 0)
                    SetSelectedNodes(null);

                // With no filter, no comparers are set, so _isSortComparersSet stays false and
                // each call rebuilds again.
                if (searchRequest != null)
                {
                    // Grouping comparers go first so that nodes are ordered by group before the
                    // sort fields.
                    var comparers = new List<NextTaskSortingComparer>();
                    var grouping = _groupingsViewModel.SelectedTaskGroupingItem;
                    if (grouping != null)
                        comparers.AddRange(NextTaskGroupingBuilder.CreateComparers(grouping, _sortFieldMapper, GetPeopleByPositions, GetUserStates));

                    comparers.AddRange(CreateSortComparers(GetSortDefinitions(searchRequest)));
                    ((SortedTreeNodesCollection<NextTaskTreeNode>)_tasks).SetSortComparers(comparers);
                    _isSortComparersSet = true;
                }
            }

            using (var matcher = NextTaskFilterMatcher.TryCreate(searchRequest))
            {
                // When no matcher can be created, the list is emptied.
                matchingTasks = matcher != null ? GetMatchingTasks(matcher).ToList() : new List<IObject>()
                ;
            }

            SyncTasksList(matchingTasks);

            // The remembered id is cleared only if its node was found, so it can still be selected
            // after a later load.
            if (SelectNode(_taskToSelectId))
                _taskToSelectId = Guid.Empty;

            if (!_isInitializing)
                UpdateTaskToolbar();
        }

        /// <summary>
        /// Makes Tasks match matchingTasks without recreating nodes that stay. For example, if A
        /// and B are shown and B and C match, A is deselected, disposed and removed, and only C
        /// gets a new node.
        /// </summary>
        private void SyncTasksList(IReadOnlyCollection<IObject> matchingTasks)
        {
            var matchingIds = new HashSet<Guid>(matchingTasks.Select(x => x.Id));
            var staleNodes = Tasks.Where(x => !matchingIds.Contains(x.StorageItem.Id)).ToList();
            if (staleNodes.Any(x => SelectedTasks.Contains(x)))
                SetSelectedNodes(SelectedTasks.Except(staleNodes).ToList());

            foreach (var node in staleNodes)
            {
                node.Dispose();
                Tasks.Remove(node);
            }

            var shownIds = new HashSet<Guid>(Tasks.Select(x => x.StorageItem.Id));
            foreach (var task in matchingTasks.Where(x => !shownIds.Contains(x.Id)))
                Tasks.Add(_nodeFactory.CreateNode(task, this, _filtersViewModel));
        }

        /// <summary>
        /// Tasks whose user state is the none state are left out before filter matching.
        /// </summary>
        private IEnumerable<IObject> GetMatchingTasks(NextTaskFilterMatcher matcher)
        {
            return _linkedTasks.Values
                .Where(CheckState)
                .Where(x => matcher.IsMatch(x));
        }

        /// <summary>
        /// Wraps the filter in a Custom NextTaskFilterItem to get the search request built from its
        /// expression.
        /// </summary>
        private SearchRequest GetFilterSearchRequest(INextTaskFilterItem filter)
        {
            var nextTaskFilterItem = new NextTaskFilterItem(FilterItemKind.Custom, filter.Caption, filter.SearchExpression, _viewModelContext.Context, _viewModelContext.DialogService);
            return nextTaskFilterItem.SearchRequest;
        }

        /// <summary>
        /// The filter's sort criteria are used unchanged unless the user has overridden them.
        /// Otherwise the override, the saved SortState or the default is used, with creation date
        /// as a tie-breaker.
        /// </summary>
        private IReadOnlyList<DSortDefinition> GetSortDefinitions(SearchRequest searchRequest)
        {
            var filterSortCriteria = searchRequest.SortCriteria?.Select(x => x.ToSortDefinition()).ToList();
            if (filterSortCriteria != null && _filterSortOverride == null)
                return filterSortCriteria;

            var sortState = filterSortCriteria == null
                ? SortState ?? DefaultSortingState
                : _filterSortOverride;

            var isAscending = sortState.SortDirection == ListSortDirection.Ascending;
            var result = new List<DSortDefinition> { new DSortDefinition { FieldName = sortState.PropertyName, Ascending = isAscending } };
            // For example, a sort by Deadline descending yields Deadline descending followed by
            // DObject.Created descending. A sort on DObject.Created itself gets no second entry.
            if (sortState.PropertyName != "DObject.Created")
                result.Add(new DSortDefinition { FieldName = "DObject.Created", Ascending = isAscending });

            return result;
        }

        private void OnSelectedGroupingChanged(object sender, EventArgs e)
        {
            // Expanded states are cleared because the group keys change with the grouping.
            TaskGroupingsExpandedStateManager.ClearStates();

            UpdateGroupDescriptions();
            ApplySelectedFilter(rebuild: true);
            UpdateTaskToolbar();
        }

        /// <summary>
        /// Adds one group description per distinct grouping field, so a field repeated across
        /// levels is added only once.
        /// </summary>
        private void UpdateGroupDescriptions()
        {
            GroupDescriptions.Clear();

            var grouping = _groupingsViewModel.SelectedTaskGroupingItem;
            if (grouping == null)
                return;

            var addedFields = new HashSet<string>();
            foreach (var level in grouping.Levels)
            {
                if (!addedFields.Add(level.GroupingField.LuceneName))
                    continue;

                GroupDescriptions.Add(
                    NextTaskGroupingBuilder.CreateGroupDescription(
                        level,
                        Repository,
                        GetUserStates));
            }
        }

        /// <summary>
        /// When the selected filter has its own sort criteria, the choice becomes an unsaved
        /// override. Otherwise it is stored in SortState and saved. Either way the list is rebuilt.
        /// </summary>
        private void OnSortStateChange(SortStateS sortState)
        {
            if (sortState == null)
                return;

            var filter = _filtersViewModel.SelectedFilter;
            if (filter != null && GetFilterSearchRequest(filter).SortCriteria != null)
            {
                _filterSortOverride = sortState;
            }
            else
            {
                SortState = sortState;
                SaveSettings();
            }

            ApplySelectedFilter(true);
        }

        #region ISupportSettingsSerialization

        /// <summary>
        /// The key under which this view model's settings are stored.
        /// </summary>
        string ISupportSettingsSerialization.UniqueName
        {
            get
            {
                return "LinkedTasksViewModel";
            }
        }
        #endregion

        #region ITabPage
        public Guid TabId { get; }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName["SortState"] = DefaultSortingState;
        }

        /// <summary>
        /// No stored value is converted, whatever its version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        #endregion

        // The display options of the task toolbar, as the task viewer has them.
        public bool ShowSubtasksCollapsed { get; set; }
        /// <summary>
        /// Each read of these properties creates a new command.
        /// </summary>
        public ICommand ShowCompletedCommand => new DelegateCommand(() => ToggleAndReload(() => IsHidingCompletedChildren = !IsHidingCompletedChildren));
        public ICommand ShowRevokedCommand => new DelegateCommand(() => ToggleAndReload(() => IsHidingRevokedChildren = !IsHidingRevokedChildren));
        public ICommand ShowTaskGroupingsCollapsedCommand => new DelegateCommand(() => ToggleAndReload(() => ShowTaskGroupingsCollapsed = !ShowTaskGroupingsCollapsed));
        public ICommand ShowWorkflowsCollapsedCommand => new DelegateCommand(() => ToggleAndReload(() => _showTaskGroupingsCollapsed = !_showTaskGroupingsCollapsed));
        public ICommand ShowSubtasksCollapsedCommand => new DelegateCommand(() => ToggleAndReload(() => ShowSubtasksCollapsed = !ShowSubtasksCollapsed));
        public ICommand ToggleTasksGroupingByWorkflowsAndStagesCommand => new DelegateCommand(() => ToggleAndReload(() => GroupByWorkflowsAndStages = !GroupByWorkflowsAndStages));

        /// <summary>
        /// Applies the toggle, saves the settings, reloads the tasks and rebuilds the toolbar, in
        /// that order.
        /// </summary>
        private void ToggleAndReload(Action toggle)
        {
            toggle();
            SettingsSerializer.Current.Save(this);
            ReloadTasks();
            UpdateTaskToolbar();
        }

        /// <summary>
        /// Builds a new toolbar collection each time and notifies the view, because the collection
        /// itself is replaced.
        /// </summary>
        public override void UpdateTaskToolbar()
        {
            ToolbarItems = new ObservableCollection<object>();
            LinkedNextTasksListToolbarFiller.Fill(
                new ToolbarBuilder(ToolbarItems),
                _filtersViewModel,
                this,
                GetFilterTaskCount);
            NotifyOfPropertyChange(nameof(ToolbarItems));
        }

        #region IObjectListener

        /// <summary>
        /// Reloads when an object notification concerns the document or a subscribed task, since a
        /// change to the document can alter its relations. Other notification types are ignored.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            if (notificationType != NotificationType.Object)
                return;

            var changedIds = ids as Guid[] ?? ids.ToArray();
            var anyTaskChanged = changedIds.Any(x => x == _objectNodeViewModel.StorageItem.Id || _subscribedTasksIds.Contains(x));
            if (!anyTaskChanged)
                return;

            ReloadTasks();
        }
        #endregion

        /// <summary>
        /// Tasks and workflows created from this list get the document attached.
        /// </summary>
        protected override CreateNextTaskDialogViewModel CreateNewTask(INType type)
        {
            var viewModel = base.CreateNewTask(type);
            viewModel.AttachmentsManager.AddObjectAttachments(new List<INodeViewModel> { _objectNodeViewModel });
            return viewModel;
        }

        protected override CreateNextTaskDialogViewModel CreateNewSubTask(INType type)
        {
            var viewModel = base.CreateNewSubTask(type);
            viewModel.AttachmentsManager.AddObjectAttachments(new List<INodeViewModel> { _objectNodeViewModel });
            return viewModel;
        }

        protected override WorkflowDialogViewModel CreateNewWorkflow(INType type)
        {
            var workflowViewModel = base.CreateNewWorkflow(type);
            workflowViewModel.SetAttachments(new List<INodeViewModel> { _objectNodeViewModel });
            return workflowViewModel;
        }

        protected override WorkflowDialogViewModel CreateNewSubWorkflow(INType type)
        {
            var viewModel = base.CreateNewSubWorkflow(type);
            viewModel.SetAttachments(new List<INodeViewModel> { _objectNodeViewModel });
            return viewModel;
        }

        protected override CreateNextTaskDialogViewModel CreateTaskFromTemplate(TemplateValue template)
        {
            var viewModel = base.CreateTaskFromTemplate(template);
            viewModel.AttachmentsManager.AddObjectAttachments(new List<INodeViewModel> { _objectNodeViewModel });

            return viewModel;
        }

        protected override WorkflowDialogViewModel CreateWorkflowFromTemplate(TemplateValue template)
        {
            return base.CreateWorkflowFromTemplate(template, new List<INodeViewModel> { _objectNodeViewModel });
        }

        /// <summary>
        /// Creates one comparer per sort definition, in order. Only the last comparer enables
        /// comparison by a second field; with three definitions, only index 2 does.
        /// </summary>
        private List<NextTaskSortingComparer> CreateSortComparers(IReadOnlyList<DSortDefinition> sortDefinitions)
        {
            return sortDefinitions
                .Select((definition, index) => new NextTaskSortingComparer(
                    _sortFieldMapper,
                    new SortStateS(
                        definition.FieldName,
                        definition.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending),
                    GetPeopleByPositions,
                    GetUserStates,
                    definition.ComparerType,
                    enableComparisonBySecondField: index == sortDefinitions.Count - 1))
                .ToList();
        }

        protected IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            return UserStateByIdsCache.GetUserStates(Repository.GetMetadata());
        }

        /// <summary>
        /// False for tasks whose user state is the none state. Such tasks are hidden from the list
        /// and from counts.
        /// </summary>
        private bool CheckState(IObject obj)
        {
            return obj.ToNextTask().UserState.Id != SystemStates.NONE_STATE_ID;
        }

        bool CanNavigateToTask(object param)
        {
            return SelectedTasks.Any();
        }

        private void InitCommands()
        {
            _onTaskDoubleClickCommand = new DelegateCommand<object>(_ => Navigate(), CanNavigateToTask)
            {
                Caption = Resources.NavigateToTaskCaption
            };
            _sortCommand = new DelegateCommand<SortStateS>(OnSortStateChange);
            // Selecting the grouping that is already active clears it. Selecting any other
            // grouping activates that one.
            _groupCommand = new DelegateCommand<INextTaskGroupingItem>(
                grouping => _groupingsViewModel.SetGroupingItem(grouping != _groupingsViewModel.SelectedTaskGroupingItem ? grouping : null));
        }

        /// <summary>
        /// Opens the first selected task. Nothing happens when no task is selected.
        /// </summary>
        private void Navigate()
        {
            var first = SelectedTasks.FirstOrDefault();
            if (first == null)
                return;

            _viewModelContext.Context.GetNavigationProvider().ShowObject(first.StorageItem.Id);
        }

        /// <summary>
        /// After a state change, tasks now in the none state are disposed and removed from the list
        /// at once. They stay in _linkedTasks until the next reload.
        /// </summary>
        protected override void SetState(Guid? stateId, string attrName, List<INextTaskTreeNode> selectedTasks, IViewModelContext viewModelContext)
        {
            base.SetState(stateId, attrName, selectedTasks, viewModelContext);

            foreach (var item in selectedTasks.Where(x => !CheckState(x.StorageItem)))
            {
                item.Dispose();
                Tasks.Remove((NextTaskTreeNode)item);
            }
        }

        /// <summary>
        /// Repeated calls do nothing. Setting _disposed also makes any load still in flight discard
        /// its results.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            _filtersViewModel.SelectedFilterChanged -= OnSelectedFilterChanged;
            _groupingsViewModel.SelectedGroupingChanged -= OnSelectedGroupingChanged;
            Repository.Unsubscribe(_subscribedTasksIds.ToList(), this);
            Repository.Unsubscribe(new[] { _objectNodeViewModel.RealId }, this);
            foreach (var task in _tasks)
                task.Dispose();
        }

        /// <summary>
        /// Skips saving while settings are being restored in the constructor.
        /// </summary>
        private void SaveSettings()
        {
            if (!_isInitializing)
                SettingsSerializer.Current.Save(this);
        }
    }
}
