/*
 * Runs one stage of a workflow task dialog: it holds the stage's executor items, builds new ones
 * whose task type comes from the stage default or the previous executor, and keeps a stage
 * deadline that summarises executor deadlines. Attribute and attachment queries go straight to the
 * workflow's attribute source, while read-only state and permission to add stages come from the
 * shared stage manager. Adding executors through AddExecutorItem or the selector dialog ends in
 * Invalidate, which refreshes the stage manager, then the base view model, then the stage
 * deadline. For an existing stage, the source object's state decides whether the stage counts as
 * started and whether it may be deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    public class WorkflowStageViewModel : TaskParticipantsViewModel, IWorkflowStageViewModel,
        IWorkflowExecutorsManager, IDateTimeViewModelHost

    {
        public WorkflowStageViewModel(INType workflowType, IAttrsSource workflowAttrsSource,
            IWorkflowStageOrgUnitItemsCollection orgUnitItemsCollection, IStageManager stageManager,
            IViewModelContext viewModelContext,
            IObjectCardViewModelContext objectCardViewModelContext, OrgUnitAttributeConfiguration attributeConfiguration,
            long index, bool allowShowingCurrentPerson, IObject sourceStageObject = null, bool isShowingExistingStage = false)
            : base(orgUnitItemsCollection, objectCardViewModelContext, allowShowingCurrentPerson, attributeConfiguration)

        {
            _workflowAttrsSource = workflowAttrsSource;
            _workflowStageOrgUnitItemsCollection = orgUnitItemsCollection;
            _index = index;
            // The same index is kept as long and as int; Convert.ToInt32 throws OverflowException
            // for a value outside the int range.
            _objectIndex = Convert.ToInt32(index);
            _stageManager = stageManager;
            _viewModelContext = viewModelContext;
            _isShowingExistingStage = isShowingExistingStage;
            _sourceStageObject = sourceStageObject;
            _id = sourceStageObject?.Id;
            // Default deadline is the end of tomorrow: a stage created on the 5th at any hour
            // starts with the 6th at 23:59:59.
            _stageDeadline = DateTime.Today + new TimeSpan(1, 23, 59, 59);
            StageType = viewModelContext.Context.TaskTypesService.GetStageType(workflowType);
            // A null workflowType yields false here, while GetStageType still receives the null.
            PreferRelativeDeadline = workflowType?.ParsedConfiguration().PreferRelativeDeadline ?? false;
            WorkflowTaskTypes =
                viewModelContext.Context.TaskTypesService.GetStageTaskTypes(StageType)
                    .Select(x => new TaskTypeItem(x))
                    .ToList();
            // Null when the stage type has no task types, and then new executor items get a null
            // TaskType unless a previous item supplies one.
            _defaultTaskType = WorkflowTaskTypes.FirstOrDefault()?.Type;

            // Only new stages get the empty placeholder executor row; existing stages are filled
            // later through InitOrgUnitItemFromExisting.
            if (!isShowingExistingStage)
                CreateNewOrgUnitItemExt();

            // Created after the placeholder row, using the repository held by the base class.
            _transitionManager = new TransitionManager(_repository);
            NotifyOfPropertyChange("IsDeleteButtonVisible");
        }

        /// <summary>
        /// Formatted from _objectIndex, not Index, which is why the ObjectIndex setter also raises
        /// a Caption change.
        /// </summary>
        public virtual string Caption => string.Format(Resources.StageFormatString, _objectIndex);

        public event EventHandler StageDeadlineChanged;

        private readonly INType _defaultTaskType;
        private readonly IAttrsSource _workflowAttrsSource;
        private readonly IWorkflowStageOrgUnitItemsCollection _workflowStageOrgUnitItemsCollection;

        protected long _index;

        protected int _objectIndex;

        #region Свойства

        public long Index
        {
            get => _index;
            set
            {
                _index = value;
                NotifyOfPropertyChange("Index");
            }
        }

        public int ObjectIndex
        {
            get => _objectIndex;
            set
            {
                _objectIndex = value;
                NotifyOfPropertyChange("ObjectIndex");
                NotifyOfPropertyChange("Caption");
            }
        }

        /// <summary>
        /// Picks this stage's items, or all stages' items when this stage has none, and returns the
        /// last WorkflowExecutorItem whose stage Index is not greater than this one; null if none
        /// qualifies.
        /// </summary>
        public WorkflowExecutorItem GetPreviousExecutorItem()
        {
            var executorItems = _workflowStageOrgUnitItemsCollection.OrgUnitItems.ToList();
            if (!executorItems.Any())
                executorItems = _workflowStageOrgUnitItemsCollection.AllStagesOrgUniteItems.ToList();

            var prev = executorItems
                .OfType<WorkflowExecutorItem>()
                .LastOrDefault(x => ((IWorkflowExecutorsManager) x.Stage).Index <= Index);
            return prev;
        }

        public IOrgUnitItemsCollection Items => _orgUnitItemsCollection;

        protected readonly IStageManager _stageManager;
        private readonly IViewModelContext _viewModelContext;
        private readonly bool _isShowingExistingStage;

        /// <summary>
        /// Deletion needs the stage manager to allow adding stages, a writable stage, and a stage
        /// state that allows revocation.
        /// </summary>
        public bool IsDeleteButtonVisible => _stageManager.CanAddStages && !IsReadonly && StageCanBeRevoked();

        #endregion Свойства

        public List<TaskTypeItem> WorkflowTaskTypes { get; }

        #region IWorkflowStageViewModel

        public bool PreferRelativeDeadline { get; }

        /// <summary>
        /// Stage attributes are the workflow's attributes, so every stage reports the same values
        /// and attachments.
        /// </summary>
        public IReadOnlyDictionary<string, DValue> GetAttrValues(bool handleNumeratorValues = true)
        {
            return _workflowAttrsSource.GetAttrValues(handleNumeratorValues);
        }

        public IReadOnlyList<INodeViewModel> ObjectAttachments => _workflowAttrsSource.ObjectAttachments;

        public IReadOnlyList<string> FileAttachments => _workflowAttrsSource.FileAttachments;

        public INType StageType { get; }

        public IStageManager StageManager => _stageManager;
    
        #endregion
        
        /// <summary>
        /// Null when there are no task types or the first one has no attribute named deadlineDate.
        /// </summary>
        public string DeadlineAttrTitle =>
            WorkflowTaskTypes.FirstOrDefault()?.Type.Attributes.FirstOrDefault(x => x.Name == "deadlineDate")
                ?.Title;

        private DateTime? _stageDeadline;

        /// <summary>
        /// Плановая дата окончания этапа(выполнения)
        /// </summary>
        public DateTime? StageDeadline
        {
            get => _stageDeadline;
            set
            {
                _stageDeadline = value;
                NotifyOfPropertyChange("StageDeadline");
            }
        }

        private int? _deadlineDays;

        /// <summary>
        /// Срок в днях
        /// </summary>
        public int? DeadlineDays
        {
            get => _deadlineDays;
            set
            {
                _deadlineDays = value;
                NotifyOfPropertyChange("DeadlineDays");
            }
        }

        private bool _isStageDeadlineRelative;

        public bool IsStageDeadlineRelative
        {
            get => _isStageDeadlineRelative;
            set
            {
                _isStageDeadlineRelative = value;
                NotifyOfPropertyChange("IsStageDeadlineRelative");
            }
        }

        public override bool IsReadonly
        {
            // Read-only state always comes from the stage manager; the setter discards any
            // assigned value.
            get => GetIsReadonly();
            set { }
        }

        public bool IsNew => !_isShowingExistingStage;

        /// <summary>
        /// A stage counts as started only when its source object has a non-null state that differs
        /// from the "none" state; new stages and objects without a state attribute return false.
        /// </summary>
        public bool StageIsStarted()
        {
            if (_sourceStageObject == null)
                return false;
            if (!_sourceStageObject.Attributes.TryGetValue("state", out var value))
                return false;
            var stateId = value.GuidValue;
            return stateId != null && stateId != SystemStates.NONE_STATE_ID;
        }

        public void OnStageDeadlineChanged()
        {
            // Marks the data as changed before notifying listeners, so handlers already see the
            // stage as modified.
            _isDataChanged = true;
            StageDeadlineChanged?.Invoke(this, EventArgs.Empty);
        }

        private readonly TransitionManager _transitionManager;
        private readonly IObject _sourceStageObject;

        public WorkflowExecutorItem AddExecutorItem(int positionId, bool fillFromPreviousItem)
        {
            // The cast holds because the CreateOrgUnitItem override in this class always builds a
            // WorkflowExecutorItem.
            var item = (WorkflowExecutorItem) CreateOrgUnitItem(positionId, fillFromPreviousItem);
            _orgUnitItemsCollection.AddOrgUnitItem(item);
            Invalidate();
            return item;
        }

        public override void Invalidate()
        {
            // The stage manager refreshes first and the stage deadline last, so the deadline is
            // computed from executor items after the base refresh.
            _stageManager.Invalidate();
            base.Invalidate();
            InvalidateStageDeadline();
        }

        protected bool GetIsReadonly()
        {
            return _stageManager.IsReadonly;
        }

        /// <summary>
        /// Calls made through IDateTimeViewModelHost do nothing here; the stage deadline is
        /// recomputed only by the public Invalidate.
        /// </summary>
        void IDateTimeViewModelHost.Invalidate()
        {
        }

        /// <summary>Выбираем самый поздний срок для отображения на этапе</summary>
        private void InvalidateStageDeadline()
        {
            // With no items the previous StageDeadline, DeadlineDays and relative flag stay as
            // they were.
            if (_orgUnitItemsCollection.OrgUnitItems.Count == 0) 
                return;

            TaskExecutorItem deadlinedExecutorItem = null;
            //все трудоисполнители
            var allExecutorItems = _orgUnitItemsCollection.OrgUnitItems.OfType<TaskExecutorItem>().ToList();

            //относительные сроки
            var relativeDatedItems
                = allExecutorItems
                    .Where(x => x.IsRelativeDeadline)
                    .ToList();
            // Relative deadlines take priority: if any executor has one, only those executors are
            // considered and the stage is marked relative.
            if (relativeDatedItems.Any())
            {
                foreach (var executorItem in relativeDatedItems)
                {
                    // Keeps the latest deadline and on ties the earlier item: deadlines 10th,
                    // 12th, 12th select the first item with the 12th.
                    if (deadlinedExecutorItem != null &&
                        !(deadlinedExecutorItem.Deadline < executorItem.Deadline)
                       )
                        continue;

                    deadlinedExecutorItem = executorItem;
                }

                // deadlinedExecutorItem is set here because the loop ran over at least one item
                // and the first item is always taken.
                StageDeadline = deadlinedExecutorItem.Deadline;
                DeadlineDays = deadlinedExecutorItem?.DateTimeViewModel?.DeadlineDays;
                IsStageDeadlineRelative = true;

                return;
            }


            //не относительные сроки
            foreach (var executorItem in allExecutorItems)
            {
                if (deadlinedExecutorItem != null &&
                    !(deadlinedExecutorItem.Deadline < executorItem.Deadline)
                   )
                    continue;

                deadlinedExecutorItem = executorItem;
            }

            DeadlineDays = deadlinedExecutorItem?.DateTimeViewModel?.DeadlineDays;

            // A missing deadline or DateTime.MinValue is shown as no stage deadline.
            StageDeadline = (deadlinedExecutorItem?.Deadline == null || deadlinedExecutorItem?.Deadline == DateTime.MinValue) ? null : deadlinedExecutorItem.Deadline;
            // This is false here, since reaching this point means no executor had a relative
            // deadline.
            IsStageDeadlineRelative = allExecutorItems.Any(x => x.IsRelativeDeadline);
        }

        /// <summary>
        /// Does nothing; new stages get their placeholder row from CreateNewOrgUnitItemExt in the
        /// constructor instead.
        /// </summary>
        protected override void CreateNewOrgUnitItem()
        {
        }

        /// <summary>
        /// Closing or cancelling the selector leaves the executors untouched; otherwise the old and
        /// chosen lists are compared with AreItemsEqual to find additions and removals.
        /// </summary>
        protected override async void ShowExecutorList()
        {
            var executorSelector = CreateExecutorSelectorViewModel();
            if (!_dialogService.ShowDialog(executorSelector).GetValueOrDefault())
                return;

            // Исполнители, которые были до открытия диалога executorSelector
            var oldExecutors = _orgUnitItemsCollection.OrgUnitItems.OfType<OrgUnitItem>().ToList();
            // Получили список исполнителей после выбора необходимых в executorSelector
            var newExecutorModels = executorSelector.Executors.ToList();

            // Формируем список удаленных исполнителей, то что находится в списке oldExecutors но нет в newExecutorModels
            var deletedExecutors = oldExecutors.Where(x =>
                    newExecutorModels.All(y => !AreItemsEqual(x, y)));
            // Формируем список добавленных исполнтелей, то что находится в списке newExecutorModels но нет в oldExecutors
            var addedItems = newExecutorModels.Where(x =>
                oldExecutors.All(y => !AreItemsEqual(y, x)));

            // Обрабатываем добавленных исполнителей, добавляем их в список исполнителей исполняемого документа
            foreach (var exevtorViewModel in addedItems)
            {
                // Each added executor starts with empty id and is placed in the collection only
                // after its attachments have loaded.
                var executorItem = new WorkflowExecutorItem(Guid.Empty, _viewModelContext, this,
                        exevtorViewModel.PositionId, true)
                { ShowDetails = true };
                await FillExecutorItemFromViewModelAsync(executorItem, exevtorViewModel);
                _orgUnitItemsCollection.AddOrgUnitItem(executorItem);
            }

            // Обрабатываем удаленных исполнтелей, удаляем их из списка исполнителей исполняемого документа
            foreach (var deleted in deletedExecutors)
            {
                // deletedExecutors is enumerated lazily here, after the additions, but it compares
                // against the oldExecutors snapshot, so newly added items are never removed.
                _orgUnitItemsCollection.Remove(deleted);
            }

            // Changed means the current items differ, ignoring order, from the baseline recorded
            // in _loadedExecutorItems.
            _isExecutorsChanged = !SequenceExtensions.SequenceEqualIgnoreOrder(_orgUnitItemsCollection.OrgUnitItems, _loadedExecutorItems);
            Invalidate();
        }

        /// <summary>
        /// Adds the placeholder row and records it in the baseline list, so the placeholder alone
        /// does not count as an executor change.
        /// </summary>
        public void CreateNewOrgUnitItemExt()
        {

            var executorItem = new NewWorkflowExecutorItem(_repository, _dialogService.UiThreadDispatcher, this, CanAddExecutors);
            _orgUnitItemsCollection.AddOrgUnitItem(executorItem);
            if (_loadedExecutorItems == null)
                _loadedExecutorItems = new List<OrgUnitItemBase> { executorItem };
            else
                _loadedExecutorItems.Add(executorItem);
        }

        /// <summary>
        /// Task type comes from the stage default, or from the previous executor when
        /// fillFromPreviousItem is set and one exists.
        /// </summary>
        protected override OrgUnitItem CreateOrgUnitItem(int orgUnitId, bool fillFromPreviousItem)
        {
            var executorItem = new WorkflowExecutorItem(Guid.Empty, _viewModelContext, this, orgUnitId, fillFromPreviousItem)
            {
                ShowDetails = true
            };

            var taskType = _defaultTaskType;
            if (fillFromPreviousItem)
            {
                var prev = GetPreviousExecutorItem();
                if (prev != null)
                    taskType = prev.TaskType;
            }

            executorItem.TaskType = taskType;
            return executorItem;
        }

        /// <summary>
        /// Rebuilds an item from a saved task, keeping its id, attributes, attachments, deadline
        /// and type, with details collapsed.
        /// </summary>
        public OrgUnitItem InitOrgUnitItemFromExisting(INextTask task, IObject source)
        {
            var item = new WorkflowExecutorItem(task.Id, _viewModelContext, this, task.ExecutorPosition.Id, false,
                task.Attributes, task.Attachments, source)
            {
                Deadline = task.DeadlineDate,
                TaskType = task.Type,
                ShowDetails = false
            };
            // Only tasks still in the "none" state that carry relativeDeadlineDays get a
            // recalculated deadline.
            var deadlineSplit =
                task.UserState.Id == SystemStates.NONE_STATE_ID
                && task.Attributes.ContainsKey("relativeDeadlineDays")
                    ? DeadlineSplit.Parse((task.Attributes["relativeDeadlineDays"])?.StrValue)
                    : null;
            //относительный срок для невыполненных зачиток
            if (deadlineSplit != null)
            {
                // The relative deadline is counted from now and converted to local time, replacing
                // the saved DeadlineDate.
                var newDeadline = DeadlineSplitCalculator.GetNewDeadlineFromNow(deadlineSplit);
                item.Deadline = newDeadline.ToLocalTime();
            }

            return item;
        }

        /// <summary>
        /// Besides the base comparison the task type ids must match, so the same position with a
        /// changed task type counts as one removal plus one addition.
        /// </summary>
        protected override bool AreItemsEqual(OrgUnitItem left, IOrgUnitItemViewModel right)
        {
            var leftWofr = (TaskExecutorItem)left;
            var rightWofr = (NextTaskWorkflowExecutorViewModel)right;

            return base.AreItemsEqual(left, right) && leftWofr.TaskType?.Id == rightWofr.SelectedTaskType?.Id;
        }

        /// <summary>
        /// The returned task completes when the item raises AttachmentsLoaded; the handler
        /// unsubscribes itself after the first call so SetResult runs once.
        /// </summary>
        private Task FillExecutorItemFromViewModelAsync(OrgUnitItemBase item, IOrgUnitItemViewModel taskExecutorViewModel)
        {
            var tcs = new TaskCompletionSource<bool>();
            var executorItem = (WorkflowExecutorItem)item;
            EventHandler onAttachmentsLoaded = null;
            onAttachmentsLoaded = (s, a) =>
            {
                tcs.SetResult(true);
                executorItem.AttachmentsLoaded -= onAttachmentsLoaded;
            };
            executorItem.AttachmentsLoaded += onAttachmentsLoaded;
            var wofrvm = (NextTaskWorkflowExecutorViewModel)taskExecutorViewModel;
            executorItem.TaskType = wofrvm.SelectedTaskType;
            return tcs.Task;
        }

        /// <summary>
        /// Passes the current executors' position, deadline, relative flag and task type so the
        /// selector can show the existing choices.
        /// </summary>
        protected override IOrgUnitSelectorViewModel CreateExecutorSelectorViewModel()
        {
            var existingExecutorInfo = OrgUnitItems.OfType<TaskExecutorItem>()
                .Select(x => new WorkflowExecutorItemInfo(x.PositionId, x.Deadline, x.IsRelativeDeadline, x.TaskType,
                    StageType))
                .ToList();

            // Task type of the last workflow executor across all stages, or null when there is
            // none.
            var lastExistingTaskType = ((WorkflowExecutorItem)_workflowStageOrgUnitItemsCollection.AllStagesOrgUniteItems.LastOrDefault(x => x is WorkflowExecutorItem))?.TaskType;

            return new NextTaskWorkflowExecutorsSelectorViewModel(StageType, _context,
                existingExecutorInfo, _attributeConfiguration, lastExistingTaskType);
        }

        public override string ToString()
        {
            return $"Stage:{StageType.Name};Index:{Index};";
        }
        /// <summary>
        /// Returns true when there is no source object or its type has no state attribute, false
        /// when the current state is a completion state, and otherwise true only if the current
        /// person has a transition to the revoked state.
        /// </summary>
        private bool StageCanBeRevoked()
        {
            var state = _sourceStageObject?.Type.Attributes.FirstOrDefault(x => x.Name == "state");

            if (state == null) return true;
            if (_sourceStageObject.Attributes.TryGetValue("state", out var stateValue))
            {
                if (stateValue.GuidValue != null)
                {
                    // A completed stage can never be deleted, whatever transitions exist.
                    if (_repository.GetUserState(stateValue.GuidValue.Value).IsCompletionState)
                    {
                        return false;
                    }
                }
            }

            var currentState = _sourceStageObject.Attributes;

            if (_transitionManager.GetAvailableTransitions(state, currentState, _repository.CurrentPerson())
                .Any(x => x.StateTo.Equals(SystemStates.TASK_REVOKED_STATE_ID)))
            {
                return true;
            }

            return false;
        }
    }
}
