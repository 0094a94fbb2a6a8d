/*
 * Keeps the stages of a workflow and the executors assigned to each stage, and lets the user add,
 * delete and select stages. Executors of all stages share one observable collection. Each stage
 * gets an adapter that filters that collection by the stage's id and rebuilds its own list on
 * every change. Stages are either created empty through AddStage or rebuilt from the stage objects
 * of a parent process through ReloadStages. Executors that existed before and are removed are
 * gathered in a list exposed as RemovedExecutors, and each change to the shared collection calls
 * the invalidate callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Properties;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using IDialogServiceBase = Welletec.Pilot.Client.IDialogService;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    /// <summary>
    /// Passed as the IStageManager to every stage it creates, so stages and their adapters reach
    /// back into this object's shared executor collection.
    /// </summary>
    internal class WorkflowViewModel : PropertyChangedBase, IStageManager
    {
        private readonly INType _workflowType;
        private readonly IAttrsSource _workflowAttrsSource;
        private readonly IViewModelContext _viewModelContext;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly Action _invalidate;
        /// <summary>
        /// Ordered by position; the stage at list position i carries Index i + 1, and DeleteStage
        /// and SelectAllStage rely on this when they turn an Index back into a list position.
        /// </summary>
        private readonly List<WorkflowStageViewModel> _stages;
        /// <summary>
        /// Flat list of executor items for all stages; an item belongs to the stage whose Id equals
        /// the item's OrgUnitsListManager.Id.
        /// </summary>
        private readonly ObservableCollection<IOrgUnitItemBase> _executors;
        /// <summary>
        /// Executors that were not new when removed, collected here and exposed through
        /// RemovedExecutors.
        /// </summary>
        private readonly List<WorkflowExecutorItem> _removedTasks;
        /// <summary>
        /// Null until SelectedExecutors is first assigned; after that, never null.
        /// </summary>
        private List<TaskExecutorItem> _selectedExecutors;
        private bool _isReadonly;
        /// <summary>
        /// Set to true by InvalidateIsDataChanged whenever a stage is added or deleted.
        /// </summary>
        protected bool _isDataChanged;
        private IRaiseCanExecuteChangedCommand _addStageCommand;
        private IRaiseCanExecuteChangedCommand _deleteStageCommand;
        private IRaiseCanExecuteChangedCommand _selectAllStageCommand;
        private IObject _parentProcess;

        public event EventHandler SelectedExecutorsChanged;

        public WorkflowViewModel(INType workflowType, IAttrsSource workflowAttrsSource, IViewModelContext viewModelContext, Action invalidate, bool createEmptyStage = true)
        {
            _workflowType = workflowType;
            _workflowAttrsSource = workflowAttrsSource;
            _viewModelContext = viewModelContext;
            _dialogService = _viewModelContext.DialogService;
            _context = _viewModelContext.Context;
            _invalidate = invalidate;
            _stages = new List<WorkflowStageViewModel>();
            _removedTasks = new List<WorkflowExecutorItem>();

            _executors = new ObservableCollection<IOrgUnitItemBase>();
            // Subscribed before any stage adapter is created, so this handler runs ahead of the
            // adapters' own handlers on each change.
            _executors.CollectionChanged += OnExecutorsChanged;
            ExecutorsCollection = new CollectionViewSource()
            {
                Source = _executors
            };
            // Groups the view of the shared collection by the OrgUnitsListManager of each
            // TaskExecutorItem.
            ExecutorsCollection.SetGroup<TaskExecutorItem>("OrgUnitsListManager", null);

            _addStageCommand = new DelegateCommand(AddStage, CanAddStage) { Icon = Icons.Instance.AddIcon, Caption = Resources.AddStateButtonCaption };

            _deleteStageCommand = new DelegateCommand<long?>(DeleteStage, CanDeleteStage)
                { Hint = Resources.StageDeleteHint };

            _selectAllStageCommand = new DelegateCommand<long?>(SelectAllStage);

            // Runs after the commands exist, so the first AddStage can already refresh the add
            // command's state.
            if (createEmptyStage)
            {
                AddStage();
            }

            SelectedExecutorsDragSource = new SelectedExecutorsDragSource(this);
        }

        public string InfoMessage => null;

        public int StagesCount => _stages.Count;
        
        public CollectionViewSource ExecutorsCollection { get; }
        
        /// <summary>
        /// Выбранные исполнители
        /// </summary>
        public IList SelectedExecutors
        {
            get { return _selectedExecutors; }
            set
            {
                // Items that are not TaskExecutorItem are dropped, and a null value becomes an
                // empty list. Listeners to SelectedExecutorsChanged are notified before the
                // property change is raised.
                var taskCollection = value?.OfType<TaskExecutorItem>().ToList();
                _selectedExecutors = taskCollection ?? new List<TaskExecutorItem>();
                SelectedExecutorsChanged?.Invoke(this, null);
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// Поддержка D&amp;D для исполнителей
        /// </summary>
        public IDragSource SelectedExecutorsDragSource { get; }

        /// <summary>
        /// Свойство содержит индекс стадии, к которой необходимо добавить новых исполнителей
        /// </summary>
        public long NewExecutorItemToSelectStageIndex { get; private set; }
        
        /// <summary>
        /// Добавить стадию
        /// </summary>
        private void AddStage()
        {
            var newStage = CreateNewStageViewModel();
            newStage.StageDeadlineChanged += OnStageDeadlineChanged;
            // when new stage is created we have to copy dates of other stage to ensure correct conditions of valid data
            // dates of other stages must not contradict. new stage must has biggest date (latest)
            newStage.StageDeadline = _stages.Max(x => x.StageDeadline);
            _stages.Add(newStage);

            NotifyOfPropertyChange(() => StagesCount);
            InvalidateIsDataChanged();
            Invalidate();

            // The new stage's Index is its 1-based position, which equals the stage count right
            // after the add.
            NewExecutorItemToSelectStageIndex = newStage.Index;
            NotifyOfPropertyChange(() => NewExecutorItemToSelectStageIndex);
        }

        protected bool CanAddStage() => CanAddStages;

        /// <summary>
        /// The argument is the 1-based stage Index. For example, deleting stage 2 of 4 removes
        /// _stages[1], and the stages numbered 3 and 4 become 2 and 3.
        /// </summary>
        private void DeleteStage(long? index)
        {
            if (index == null)
                return;
            var stageIndex = Convert.ToInt32(index);
            var stageToDelete = _stages[stageIndex - 1];
            // Confirmation is asked only when the stage has executors; an empty stage is deleted
            // at once.
            if (stageToDelete.OrgUnitItems.Any())
            {
                var res = ((IDialogServiceBase)_dialogService).AskDeleteConfirmation(string.Format(Resources.StageDeleteWarningFormatString, stageToDelete.ObjectIndex));
                if (res == false)
                    return;
            }

            stageToDelete.StageDeadlineChanged -= OnStageDeadlineChanged;
            stageToDelete.DisplayOrgUnitItems.CollectionChanged -= OnExecutorsChanged;
            _stages.RemoveAt(stageIndex - 1);
            // Iterates over a snapshot, because items are removed from _executors inside the loop.
            foreach (var item in _executors.ToList())
            {
                if (item.OrgUnitsListManager.Id != stageToDelete.Id)
                    continue;
                if (item is WorkflowExecutorItem task && !task.IsNew)
                {
                    _removedTasks.Add(task);
                }
                _executors.Remove(item);
            }
            // Shifts down only the stages after the deleted one, so the rule Index = position + 1
            // still holds.
            for (var i = stageIndex - 1; i < _stages.Count; i++)
            {
                _stages[i].Index = _stages[i].Index - 1;
            }
            NotifyOfPropertyChange(() => StagesCount);
            InvalidateIsDataChanged();
        }

        private void SelectAllStage(long? index)
        {
            if (index == null)
                return;
            var stageIndex = Convert.ToInt32(index);
            var stage = _stages[stageIndex - 1];
            // Union adds the stage's tasks to the current selection without repeating items.
            // _selectedExecutors is null until SelectedExecutors has been assigned once, so an
            // empty selection is used in that case.
            var selectedExecutors = (_selectedExecutors ?? new List<TaskExecutorItem>()).Union(stage.OrgUnitItems.OfType<TaskExecutorItem>()).ToList();
            SelectedExecutors = selectedExecutors;
        }

        /// <summary>
        /// The stage argument is not used; deletion depends only on the read-only flag.
        /// </summary>
        protected virtual bool CanDeleteStage(long? stage) => !IsReadonly;
        
        protected void OnStageDeadlineChanged(object sender, EventArgs e) => InvalidateCommandsState();
        
        private void InvalidateIsDataChanged()
        {
            _isDataChanged = true;
            InvalidateCommandsState();
            NotifyOfPropertyChange(() => InfoMessage);
        }

        protected void InvalidateCommandsState()
        {
            // Only the add command is requeried here.
            _addStageCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds a stage at the next position and chooses its ObjectIndex so that it follows both
        /// the local stages and any stages already in the parent process.
        /// </summary>
        private WorkflowStageViewModel CreateNewStageViewModel()
        {
            var index = _stages.Count + 1;
            // The adapter is created first because the stage needs it. It learns the stage id only
            // after the stage exists, at SetStageId, and its filtered list shows the new id from
            // its next refresh on.
            var orgUnitItemCollection = new WorkflowOrgUnitItemsCollectionAdapter(this);
            
            var taskTypes = _context.TaskTypesService.GetSubTaskTypes(_context.TaskTypesService.GetStageType(_workflowType));
            var orgUnitAttributeConfiguration = MergeTaskTypesConfig(taskTypes);
            
            var workflowStage = new WorkflowStageViewModel(_workflowType, _workflowAttrsSource, orgUnitItemCollection, this,
                _viewModelContext, _viewModelContext.ObjectCardContext, orgUnitAttributeConfiguration, index, true, null, false);

            // With a parent process, numbering continues after the parent's last stage by order.
            // If that order is 3 and there are no local stages, ObjectIndex is 4. If the last
            // local stage already has ObjectIndex 5, the result is 6.
            if (_parentProcess != null)
            {
                var stageType = _context.TaskTypesService.GetStageType(_workflowType);
                var parentProcessStages = GetAllStagesOfProcess(_parentProcess, stageType);
                var stage = parentProcessStages.LastOrDefault();
                if (stage != null && stage.Attributes.TryGetValue("order", out var order))
                {
                    var orderValue = Convert.ToInt32(order.IntValue);
                    if(_stages.Count > 0 && _stages.Last().ObjectIndex >= orderValue)
                        workflowStage.ObjectIndex = _stages.Last().ObjectIndex + 1;
                    else
                        workflowStage.ObjectIndex = orderValue + 1;
                }
                else
                {
                    workflowStage.ObjectIndex = index;
                }
            }
            else if(_stages.Any())
            {
                var lastStage = _stages.Last();
                if(_stages.Count > 0 && lastStage.ObjectIndex >= index)
                    workflowStage.ObjectIndex = lastStage.ObjectIndex + 1;
            } 
            orgUnitItemCollection.SetStageId(workflowStage.Id);
            return workflowStage;
        }

        /// <summary>
        /// Loads the process children of the stage type from the repository and sorts them by their
        /// "order" attribute. Objects without an order value sort as 1, and OrderBy keeps equal
        /// keys in their child order.
        /// </summary>
        private List<IObject> GetAllStagesOfProcess(IObject parentProcess, INType stageType)
        {
            return parentProcess.Children.OfType(stageType.Id)
                .Select(_context.GetRepository().GetObject)
                .OrderBy(o =>
                {
                    if (o.Attributes.TryGetValue("order", out var res))
                    {
                        if (res.IntValue != null)
                        {
                            return res.IntValue.Value;
                        }
                    }
                    return 1L;
                }).ToList();
        }

        /// <summary>
        /// Uses the "executor" attribute of each task type. The first parsed configuration is the
        /// base, and departments, groups or persons are allowed when any type allows them. First
        /// throws InvalidOperationException when no type has an "executor" attribute.
        /// </summary>
        OrgUnitAttributeConfiguration MergeTaskTypesConfig(IEnumerable<INType> taskTypes)
        {
            var configList = taskTypes.Select(t =>
                    t.Attributes.FirstOrDefault(a => a.Name == "executor"))
                .Where(a => a != null)
                .Select(a => OrgUnitAttributeConfiguration.Parse(a.Configuration))
                .ToList();

            var configuration = configList.First();
            configuration.SetFlags(true, configList.Any(s => s.AllowDepartments), configList.Any(s => s.AllowGroups),
                configList.Any(s => s.AllowPersons));

            return configuration;
        }

        /// <summary>
        /// Only stage objects that have an "order" attribute become stages; others are skipped
        /// without notice. The stored order becomes ObjectIndex and falls back to the stage's
        /// position when its value is null.
        /// </summary>
        private void CreateExistingStageViewModel(IObject stage, INType stageType)
        {
            var index = _stages.Count + 1;
            if (stage.Attributes.TryGetValue("order", out var order))
            {
                var objectIndex = order.IntValue ?? index;
                var taskstypes = _context.TaskTypesService.GetSubTaskTypes(
                    _context.TaskTypesService.GetStageType(_workflowType)).ToList();
                var orgUnitAttributeConfiguration = MergeTaskTypesConfig(taskstypes);

                var orgUnitItemCollection = new WorkflowOrgUnitItemsCollectionAdapter(this);
                var workflowStage = new WorkflowStageViewModel(_workflowType, _workflowAttrsSource, orgUnitItemCollection, this,
                    _viewModelContext, _viewModelContext.ObjectCardContext, orgUnitAttributeConfiguration, index, true, stage,
                    true) {ObjectIndex = Convert.ToInt32(objectIndex)};
               
                orgUnitItemCollection.SetStageId(workflowStage.Id);
                foreach (var stageChild in stage.Children.ToList())
                {
                    // Only children whose type is one of the stage's task sub-types become
                    // executors.
                    if (!taskstypes.Any(x => x.Id == stageChild.TypeId))
                        continue;
                    var task = _context.GetRepository().GetObject(stageChild.ObjectId);
                    if (task == null || task.IsDeleted)
                    {
                        continue;
                    }
                    var taskAsDocument = task.ToNextTask();
                    // A task still being edited is shown as an empty placeholder item instead of
                    // its data.
                    if (taskAsDocument.DataState == DataState.Editing)
                    {
                        _executors.Add(new EmptyWorkflowExecutorItem(_viewModelContext.Context.GetRepository(), workflowStage, _viewModelContext.DialogService.UiThreadDispatcher));
                    }
                    else
                    {
                        // Revoked tasks are left out of the stage.
                        if (taskAsDocument.IsRevoked == true) continue;
                        // Each add to _executors raises CollectionChanged, so every stage adapter
                        // refreshes and the invalidate callback runs once per task.
                        _executors.Add(workflowStage.InitOrgUnitItemFromExisting(taskAsDocument, task));
                    }
                }
                workflowStage.CreateNewOrgUnitItemExt();
                _stages.Add(workflowStage);
            }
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

        public IRaiseCanExecuteChangedCommand DeleteStageCommand {
            get { return _deleteStageCommand; }
            protected set
            {
                _deleteStageCommand = value;
                NotifyOfPropertyChange(() => DeleteStageCommand);
            }
        }

        public IRaiseCanExecuteChangedCommand SelectAllStageCommand
        {
            get { return _selectAllStageCommand; }
            protected set
            {
                _selectAllStageCommand = value;
                NotifyOfPropertyChange(() => SelectAllStageCommand);
            }
        }

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                if (value == _isReadonly)
                    return;
                _isReadonly = value;
                NotifyOfPropertyChange(() => IsReadonly);
            }
        }

        public bool IsRoleReadonly { get; }

        public virtual bool CanAddStages => !IsReadonly;

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<WorkflowStageViewModel> Stages => _stages;

        public List<WorkflowExecutorItem> RemovedExecutors => _removedTasks;

        public void Invalidate()
        {
            _invalidate?.Invoke();
        }

        /// <summary>
        /// OldItems is set for Remove and Replace but is null for Reset, so a Reset records no
        /// removed executors.
        /// </summary>
        private void OnExecutorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                var oldItems = e.OldItems.OfType<WorkflowExecutorItem>();
                _removedTasks.AddRange(oldItems.Where(x => !x.IsNew));
            }
            _invalidate?.Invoke();
        }

        /// <summary>
        /// The parent is stored so that stages added later are numbered after the parent's existing
        /// stages. Stages in a completion state or the revoked state are not loaded.
        /// </summary>
        public void ReloadStages(IObject parentProcess)
        {
            _parentProcess = parentProcess;
            var stageType = _context.TaskTypesService.GetStageType(_workflowType);
            var stages = GetAllStagesOfProcess(parentProcess, stageType);
            foreach (var stage in stages)
            {
                if (stage.Attributes.TryGetValue("state", out var val))
                {
                    if (val.GuidValue != null)
                    {
                        var state = _context.GetRepository().GetUserState(val.GuidValue.Value);
                        if (state != null && (state.IsCompletionState || state.Id == SystemStates.TASK_REVOKED_STATE_ID))
                        {
                            continue;
                        }
                    }
                }
                CreateExistingStageViewModel(stage, stageType);
            }
        }

        /// <summary>
        /// Gives a stage a view of the shared executor collection limited to that stage's id, and
        /// sends adds and removes from the stage back to the shared collection.
        /// </summary>
        private class WorkflowOrgUnitItemsCollectionAdapter : IWorkflowStageOrgUnitItemsCollection, IOrgUnitItemsCollection
        {
            private Guid _stageId;
            private readonly WorkflowViewModel _workflow;

            public event EventHandler OrgUnitItemsChanged;

            public ObservableCollection<IOrgUnitItemBase> OrgUnitItems { get; } = new ObservableCollection<IOrgUnitItemBase>();

            public WorkflowOrgUnitItemsCollectionAdapter(WorkflowViewModel workflow)
            {
                _workflow = workflow;
                _workflow._executors.CollectionChanged += ExecutorsCollectionChanged;
                RefreshStageExecutors();
            }

            public void SetStageId(Guid stageId)
            {
                _stageId = stageId;
            }

            private void ExecutorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                RefreshStageExecutors();
                OrgUnitItemsChanged?.Invoke(this, null);
            }

            /// <summary>
            /// Rebuilds the whole filtered list from scratch, and only TaskExecutorItem entries are
            /// kept.
            /// </summary>
            private void RefreshStageExecutors()
            {
                OrgUnitItems.Clear();
                var items = _workflow._executors.OfType<TaskExecutorItem>()
                    .Where(x => x.OrgUnitsListManager.Id == _stageId);
                foreach (var item in items)
                {
                    OrgUnitItems.Add(item);
                }
            }

            /// <summary>
            /// A NewOrgUnitItem is appended at the end. Any other item is inserted just before this
            /// stage's last item: if the stage's items are at positions 2, 3 and 4, the new one
            /// goes to 4 and the former last moves to 5. Last throws when the stage has no item
            /// yet.
            /// </summary>
            public void AddOrgUnitItem(IOrgUnitItemBase item)
            {
                if (item is NewOrgUnitItem)
                {
                    _workflow._executors.Add(item);
                }
                else
                {
                    var task = (TaskExecutorItem) item;
                    var lastItem = _workflow._executors.Last(x => x.OrgUnitsListManager.Id == _stageId);
                    var index = _workflow._executors.IndexOf(lastItem);
                    _workflow._executors.Insert(index, task);
                    // The added task becomes the only selected executor.
                    _workflow.SelectedExecutors = new List<TaskExecutorItem>() {task};
                }
            }

            public void Remove(IOrgUnitItemBase item)
            {
                _workflow._executors.Remove((TaskExecutorItem)item);
                // Setting null clears the selection to an empty list.
                _workflow.SelectedExecutors = null;
            }

            public void Clear()
            {
                // Works on a snapshot and removes only this stage's TaskExecutorItem entries; each
                // removal triggers a refresh of every adapter.
                foreach (var item in _workflow._executors.OfType<TaskExecutorItem>().ToList())
                {
                    if (item.OrgUnitsListManager.Id == _stageId)
                    {
                        _workflow._executors.Remove(item);
                    }
                }
            }

            /// <summary>
            /// Counts the filtered list, which is current only as of the last refresh.
            /// </summary>
            public int Count => OrgUnitItems.Count;

            /// <summary>
            /// A copy of all stages' items, so callers can enumerate it while the shared collection
            /// changes.
            /// </summary>
            public IEnumerable<IOrgUnitItemBase> AllStagesOrgUniteItems => _workflow._executors.ToList();
        }
    }
}
