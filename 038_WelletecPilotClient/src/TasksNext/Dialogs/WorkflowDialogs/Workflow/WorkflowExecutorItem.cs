/*
 * Extends the task executor with an embedded task card for a workflow step. Setting a task type
 * builds the card from initial attributes. These are preloaded values, or the initiator and
 * executor plus values copied from the manager or the previous executor. The card then receives
 * the relative-deadline mode and loads attachments from preloaded ids, the previous executor or
 * the manager's lists, raises AttachmentsLoaded and autofills from the last attachment. Deadline
 * changes are written into the card's deadlineDate control, and card edits invalidate the manager.
 * Revocability is recomputed on each repository notification from the task's state attribute and
 * the transitions available to the current person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    public sealed class WorkflowExecutorItem : TaskExecutorItem, IWorkflowExecutorItem
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly bool _fillFromPreviousItem;
        private IReadOnlyDictionary<string, DValue> _preloadAttrs;
        private IReadOnlyList<Guid> _preloadAttachments;
        public event EventHandler AttachmentsLoaded;
        private readonly TransitionManager _transitionManager;
        /// <summary>
        /// A fresh id per item instance, passed to CreateCard as the id of the task being built.
        /// </summary>
        public Guid CurrentTaskId { get; } = Guid.NewGuid();

        private bool _isCanBeRevoked;
        private IObject _editedObject;

        /// <summary>
        /// The base constructor runs first and resolves the executor from positionId. An item
        /// counts as new when no edited object is given. For a non-empty objectId, the source task
        /// is loaded, subscribed to by id and read for its user state.
        /// </summary>
        public WorkflowExecutorItem(Guid objectId,
                                    IViewModelContext viewModelContext,
                                    IWorkflowExecutorsManager executorsManager,
                                    int positionId,
                                    bool fillFromPreviousItem,
                                    IReadOnlyDictionary<string, DValue> preloadAttrs = null,
                                    IReadOnlyList<Guid> preloadAttachments = null,
                                    IObject editedObject = null)
            : base(viewModelContext.ObjectCardContext, executorsManager, positionId)
        {
            _viewModelContext = viewModelContext;
            _fillFromPreviousItem = fillFromPreviousItem;
            _preloadAttrs = preloadAttrs;
            _preloadAttachments = preloadAttachments;
            IsNew = editedObject == null;

            _editedObject = editedObject;

            if (!objectId.IsEmpty())
            {
                _sourceTaskObject = _repository.GetObject(objectId);
                _viewModelContext.Context.GetRepository().Subscribe(new[] { _sourceTaskObject.Id }, this);
                UpdateTask();
            }

            _transitionManager = new TransitionManager(_repository);

            // Where is deferred, so OrganisationUnit.Kind is checked on each enumeration:
            // positions see every workflow task type, and other kinds see only types that allow
            // departments.
            AvailableTaskTypes = WorkflowExecutorsManager.WorkflowTaskTypes.Where(t => OrganisationUnit.Kind == OrgUnitKind.Position || t.Type.IsDepartmentsAllowed());

            var repository = viewModelContext.Context.GetRepository();
            AsyncObjectLoader objectLoader = new AsyncObjectLoader(new ObjectsLoader(repository, viewModelContext.ConnectionListener, viewModelContext.DialogService.UiThreadDispatcher, OperationPriority.Low));

            TaskCard = new WorkflowItemObjectCardViewModel(_viewModelContext, new AttachmentToTaskAutoFillWorker(repository, objectLoader)) { Executor = this };
            TaskCard.ValuesChanged += TaskCardValuesChanged;
            // Must come after _transitionManager is created, because CanBeRevoked uses it.
            IsCanBeRevoked = CanBeRevoked();

            DropTarget = new WorkflowExecutorItemDropTarget(() => WorkflowExecutorsManager);
        }

        public bool HasCalendarSource => _dateTimeViewModel.HasCalendarSource;

        public IWorkflowItemObjectCardViewModel TaskCard { get; }

        public IWorkflowExecutorsManager WorkflowExecutorsManager
        {
            get { return (IWorkflowExecutorsManager)OrgUnitsListManager; }
            set { OrgUnitsListManager = value; }
        }

        public IEnumerable<TaskTypeItem> AvailableTaskTypes { get; }

        public bool IsCanBeRevoked
        {
            get
            {
                // New items always report as revocable, whatever the stored flag says.
                if (IsNew) { return true; }
                return _isCanBeRevoked;
            }
            set
            {
                _isCanBeRevoked = value;
                NotifyOfPropertyChange(nameof(IsCanBeRevoked));
            }
        }

        /// <summary>
        /// Because the method is async void, the TaskType setter returns before attachments finish
        /// loading. Autofill runs only after SetTaskType completes, so it sees the loaded
        /// attachments.
        /// </summary>
        protected override async void SetNewTaskType(INType taskType)
        {
            await SetTaskType(taskType);
            AutoFillTaskCardFromAttachment();
        }

        /// <summary>
        /// The base call stores the type and rebuilds the date editor first; GetInitAttrs needs
        /// that, because it filters by TaskType.Attributes. The card is created read-only-finished
        /// when the source task is in a completion state or has been revoked.
        /// </summary>
        private async Task SetTaskType(INType taskType)
        {
            base.SetNewTaskType(taskType);

            var initAttrs = GetInitAttrs(taskType, out var isRelativeDeadline);
            var isFinished = _sourceTaskObject?.ToNextTask() is { UserState: { IsCompletionState: true } } or { IsRevoked: true };
            TaskCard.CreateCard(taskType, CurrentTaskId, _editedObject, null, initAttrs, isFinished);

            TaskCard.SetNewType(taskType);

            // The relative mode is set both on the card's executor and on the deadline control's
            // own date/time view model, so the two agree.
            if (isRelativeDeadline)
            {
                TaskCard.Executor.IsRelativeDeadline = true;
                if (TaskCard.ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate") is
                    WorkflowItemDeadlineExtendedDateTimeCardControlViewModel viewModel)
                {
                    ((WorkflowItemDeadlineDateTimeViewModel)viewModel.DateTimeViewModel).IsRelativeDeadline = true;
                }
            }

            // Preloaded attributes are used only once; later type changes build initial values
            // from the defaults instead.
            _preloadAttrs = null;

            // Attachments come from the first source that applies: preloaded ids, then the
            // previous executor's card when filling from it, and otherwise the manager's object
            // and file attachments. Each branch raises AttachmentsLoaded.
            if (_preloadAttachments != null)
            {
                await TaskCard.LoadAttachmentsAsync(_preloadAttachments.ToList());
                AttachmentsLoaded?.Invoke(this, new EventArgs());

                _preloadAttachments = null;
            }
            else if (_fillFromPreviousItem)
            {
                var previousExecutor = WorkflowExecutorsManager.GetPreviousExecutorItem();

                var previousAttachments = previousExecutor?.TaskCard?.AttachmentsManager.Attachments.Select(x => x.StorageItem.Id).ToList();
                if (previousAttachments != null)
                {
                    // Only ids the card does not already have are loaded. For example, if the
                    // previous card holds {A, B} and this card holds {B}, only A is loaded.
                    var attachments = new HashSet<Guid>(previousAttachments);
                    attachments.ExceptWith(TaskCard.AttachmentsManager.Attachments.Select(x => x.StorageItem.Id));

                    await TaskCard.LoadAttachmentsAsync(attachments.ToList());
                    AttachmentsLoaded?.Invoke(this, new EventArgs());
                }
                else
                {
                    // Used when there is no previous executor or it has no card.
                    TaskCard.LoadAttachments(WorkflowExecutorsManager.ObjectAttachments.ToList(), WorkflowExecutorsManager.FileAttachments.ToList());
                    AttachmentsLoaded?.Invoke(this, new EventArgs());
                }
            }
            else
            {
                TaskCard.LoadAttachments(WorkflowExecutorsManager.ObjectAttachments.ToList(), WorkflowExecutorsManager.FileAttachments.ToList());
                AttachmentsLoaded?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Does nothing when the card has no attachments; otherwise it fills from the most recently
        /// listed attachment.
        /// </summary>
        private void AutoFillTaskCardFromAttachment()
        {
            if (!TaskCard.AttachmentsManager.Attachments.Any())
            {
                return;
            }

            TaskCard.AutoFillFromAttachment(TaskCard.AttachmentsManager.Attachments.Last().StorageItem.Id);
        }

        protected override IReadOnlyDictionary<string, DValue> GetInitAttrs(INType taskType, out bool isRelativeDeadline)
        {
            // With preloaded attributes, the deadline counts as relative when either
            // relative-deadline key is present, and those attributes are returned as they are.
            isRelativeDeadline = _preloadAttrs != null && (_preloadAttrs.ContainsKey("relativeDeadlineDays") || _preloadAttrs.ContainsKey("wdRelativeDeadline"));
            if (_preloadAttrs != null)
            {
                return _preloadAttrs;
            }

            var repository = _viewModelContext.Context.GetRepository();
            var initAttrs = new Dictionary<string, DValue>()
            {
                {"initiator", new DValue { ArrayIntValue = new[] { repository.CurrentPerson().MainPosition() }}},
                {"executor", new DValue { ArrayIntValue = new[] { _positionId }}}
            };
            // Defaults come from the manager. When filling from a previous executor that has a
            // card, that card's current control values replace them completely.
            var sourceAttrs = WorkflowExecutorsManager.GetAttrValues(false);

            if (_fillFromPreviousItem)
            {
                var previousExecutor = WorkflowExecutorsManager.GetPreviousExecutorItem();
                var values = previousExecutor?.TaskCard.ViewModelCollection.ToDictionary(x => x.Attribute.Name, x => new DValue() { Value = x.Value });
                if (values != null)
                {
                    sourceAttrs = values;
                }

                var deadlineSetter = previousExecutor?.TaskCard.ViewModelCollection
                    .FirstOrDefault(x => x.Attribute.Name == "deadlineDate") as WorkflowItemDeadlineExtendedDateTimeCardControlViewModel;
                var isPreviousRelative = deadlineSetter != null && ((WorkflowItemDeadlineDateTimeViewModel)deadlineSetter.DateTimeViewModel).IsRelativeDeadline;
                // Only reached when filling from the previous item; otherwise isRelativeDeadline
                // stays false.
                isRelativeDeadline = ChooseRelativeDeadline(isPreviousRelative, previousExecutor != null && previousExecutor.Stage == WorkflowExecutorsManager,
                    WorkflowExecutorsManager.PreferRelativeDeadline, WorkflowExecutorsManager.Index);
            }

            // Copies only keys that the task type declares as non-file attributes, and skips
            // responsible. A matching initiator or executor value in the source overwrites the
            // defaults set above.
            foreach (var attr in sourceAttrs
                .Where(sourceAttr => TaskType.Attributes.FirstOrDefault(typeAttr => typeAttr.Name == sourceAttr.Key && typeAttr.Type != MAttrType.attFile) != null).Where(s => s.Key != "responsible"))
            {
                initAttrs[attr.Key] = new DValue() { Value = attr.Value.Value };
            }

            return initAttrs;
        }
        // isPreviousRelative - релятивен ли был deadline у предыдущего задания
        // isPreviousInSameStage - было ли предыдущее задание в тот же этап что и текущее
        // stageIndex - индекс этапа, для которого выбирается считать относительный срок
        public static bool ChooseRelativeDeadline(bool isPreviousRelative, bool isPreviousInSameStage, bool preferRelativeDeadline, long stageIndex)
        {
            if (isPreviousInSameStage)
            {
                return isPreviousRelative;
            }

            if (preferRelativeDeadline && stageIndex > 1)
            {
                return true;
            }

            return isPreviousRelative;
        }

        public override void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Revocability is recomputed before the task refresh, because the notified change may
            // have moved the task's state.
            IsCanBeRevoked = CanBeRevoked();
            UpdateTask();
        }

        protected override void Apply()
        {
            Deadline = DateTimeViewModel.Deadline;
            // Unlike the base Apply, this also copies the day count from the editor.
            DeadlineDays = DateTimeViewModel.DeadlineDays;

            _executorsManager.Invalidate();
        }

        protected override void OnDeadlineChanged()
        {
            // Mirrors the deadline into the card's deadlineDate control when one exists.
            // IsRelativeDeadline changes also pass through here.
            TaskCard.ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate")?.SetValue(Deadline);
            _executorsManager.OnExecutorChanged(this);
            _executorsManager.Invalidate();
        }

        private void TaskCardValuesChanged(object sender, EventArgs e)
        {
            _executorsManager.Invalidate();
        }

        /// <summary>
        /// Returns true when there is no source task or its type lacks a state attribute. It
        /// returns false when the current state is a completion state. Otherwise it returns true
        /// only if a transition available to the current person leads to the revoked state.
        /// </summary>
        private bool CanBeRevoked()
        {
            var attribute = _sourceTaskObject?.Type.Attributes.FirstOrDefault(x => x.Name == "state");
            if (attribute == null)
            {
                return true;
            }

            if (_sourceTaskObject.Attributes.TryGetValue("state", out var dValue))
            {
                if (dValue.GuidValue != null && _repository.GetUserState(dValue.GuidValue.Value).IsCompletionState)
                {
                    return false;
                }
            }

            var availableTransitions = _transitionManager.GetAvailableTransitions(attribute, _sourceTaskObject.Attributes, _repository.CurrentPerson());

            if (availableTransitions.Any(x => x.StateTo.Equals(SystemStates.TASK_REVOKED_STATE_ID)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A get-only override, assigned in the constructor.
        /// </summary>
        public override IDropTarget DropTarget { get; }
    }
}
