/*
 * Represents one executor (an org unit position) of a task inside a workflow stage. It holds the
 * task type, deadline, relative-deadline flag, user state and a lazily built date/time editor.
 * Changes to type or deadline are reported to the shared executors manager through
 * OnExecutorChanged and Invalidate. The protected constructor subscribes the item to repository
 * notifications, and Notify then refreshes the user state from the source task. Invalidate, called
 * as the date/time host, runs Apply, which copies the editor's deadline back into Deadline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
using DateTimeViewModel = Welletec.Pilot.ClientCore.ObjectCard.DateTimeView.DateTimeViewModel;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems
{
    /// <summary>
    /// Besides its own fields, it relies on _repository, _positionId and _title, which come from
    /// OrgUnitItem.
    /// </summary>
    public class TaskExecutorItem : OrgUnitItem, IObjectsListener, IDispatchingListener, IDateTimeViewModelHost
    {
        protected IObject _sourceTaskObject;
        private readonly IObjectCardViewModelContext _context;
        protected readonly IExecutorsManager _executorsManager;
        private bool _showDetails;
        private bool _isRelativeDeadline;
        protected bool _timeSelected;
        protected DateTime? _deadline;
        protected State _state;
        private INUserState _userState;
        protected DateTimeViewModel _dateTimeViewModel;
        private bool _isReadonly;
        protected INType _taskType;
        private readonly DelegateCommand<INType> _setTaskTypeCommand;
        private int? _deadlineDays;

        /// <summary>
        /// _positionId is assigned after the protected constructor has subscribed the item, and
        /// before UpdateExecutor, so the executor refresh runs with the position already set.
        /// </summary>
        public TaskExecutorItem(IObjectCardViewModelContext context, IExecutorsManager executorsManager, int positionId) : this(context, executorsManager)
        {
            _positionId = positionId;
            UpdateExecutor();
        }


        /// <summary>
        /// The repository and UI dispatcher both come from the object card context. The item
        /// subscribes itself as an objects listener before any derived constructor code runs.
        /// </summary>
        protected TaskExecutorItem(IObjectCardViewModelContext context, IExecutorsManager executorsManager)
            : base(context.Context.GetRepository(), context.DialogService.UiThreadDispatcher, executorsManager)
        {
            _context = context;
            _executorsManager = executorsManager;
            _repository.Subscribe(this);
            // The command routes through the TaskType setter, so SetNewTaskType and any override
            // run as they would for a direct assignment.
            _setTaskTypeCommand = new DelegateCommand<INType>(type => TaskType = type);
        }

        public System.Windows.Input.ICommand SetTaskTypeCommand
        {
            get { return _setTaskTypeCommand; }
        }

        public IExecutorsManager Stage
        {
            // A direct cast, so it throws if the list manager is not an IExecutorsManager.
            get { return (IExecutorsManager)OrgUnitsListManager; }
        }

        public Guid? ObjectId
        {
            get
            {
                return _sourceTaskObject?.Id;
            }
        }

        public bool TimeSelected
        {
            get
            {
                return _timeSelected;
            }
            set
            {
                _timeSelected = value;
                NotifyOfPropertyChange(nameof(TimeSelected));
            }
        }

        public bool IsRelativeDeadline
        {
            get { return _isRelativeDeadline; }
            set
            {
                // Setting the same value returns early, so no notification, editor switch or
                // manager invalidation happens.
                if (value == _isRelativeDeadline)
                    return;

                _isRelativeDeadline = value;
                NotifyOfPropertyChange(nameof(IsRelativeDeadline));
                // Reading DateTimeViewModel may create the editor first. The editor is switched to
                // days-only input exactly while the deadline is relative.
                DateTimeViewModel.EnableDaysOnly = IsRelativeDeadline;
                OnDeadlineChanged();
            }
        }

        public int? DeadlineDays
        {
            get => _deadlineDays;
            set
            {
                _deadlineDays = value;
                NotifyOfPropertyChange(nameof(DeadlineDays));
            }
        }

        public INType TaskType
        {
            get { return _taskType; }
            set
            {
                SetNewTaskType(value);
            }
        }

        /// <summary>
        /// The editor is rebuilt after _taskType is stored, because CreateDateTimeViewModel reads
        /// the new type's deadlineDate attribute. The old editor is discarded, and the new one
        /// starts from the current _deadline.
        /// </summary>
        protected virtual void SetNewTaskType(INType taskType)
        {
            _taskType = taskType;
            NotifyOfPropertyChange(nameof(TaskType));
            _executorsManager.OnExecutorChanged(this);
            _dateTimeViewModel = CreateDateTimeViewModel();
            NotifyOfPropertyChange(nameof(DateTimeViewModel));
        }

        /// <summary>
        /// Null when there is no task type or the type has no deadlineDate attribute.
        /// </summary>
        public string DeadlineAttrTitle => TaskType?.Attributes.FirstOrDefault(x => x.Name == "deadlineDate")?.Title;

        public DateTime? Deadline
        {
            get { return _deadline; }
            set
            {
                // The order matters: the editor is updated, listeners are notified, the change is
                // reported to the manager, and finally OnDeadlineChanged runs, which in this class
                // invalidates the manager again.
                _deadline = value;
                DateTimeViewModel.Update(_deadline);
                NotifyOfPropertyChange(nameof(Deadline));
                _executorsManager.OnExecutorChanged(this);
                OnDeadlineChanged();
            }
        }

        protected virtual void OnDeadlineChanged()
        {
            _executorsManager.Invalidate();
        }

        public bool IsReadonly
        {
            // True when either this item's own flag or the owning list manager is read-only.
            get { return _isReadonly || OrgUnitsListManager.IsReadonly; }
            set
            {
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        public DateTimeViewModel DateTimeViewModel => _dateTimeViewModel ?? (_dateTimeViewModel = CreateDateTimeViewModel());

        /// <summary>
        /// The base version supplies no initial attributes and an absolute deadline. Overrides
        /// provide the values used for calendar parameters and for filling the card.
        /// </summary>
        protected virtual IReadOnlyDictionary<string, DValue> GetInitAttrs(INType taskType, out bool isRelativeDeadline)
        {
            isRelativeDeadline = false;
            return null;
        }

        /// <summary>
        /// Calendar parameters are built only when the task type has a deadlineDate attribute. The
        /// days and time editors appear only when the extended editor is enabled and the matching
        /// flag is not false, so a null flag shows them. Past dates are allowed when there is no
        /// attribute or no setting. Read-only state is read lazily through a lambda on the manager.
        /// </summary>
        private DateTimeViewModel CreateDateTimeViewModel()
        {
            var deadlineDateAttribute = _taskType?.Attributes
                .FirstOrDefault(x => x.Name == "deadlineDate");

            IWorkingCalendarParams calendarParams = null;

            if (deadlineDateAttribute != null)
                calendarParams = new WorkingCalendarParamsFactory(_context.CalendarObserver, deadlineDateAttribute)
                    .Create(GetInitAttrs(_taskType, out _));

            return new DateTimeViewModel(_context, _deadline, this, Resources.TaskDeadlineEditorCaption, deadlineDateAttribute?.ParsedConfiguration()?.DateTimeAttributeConfiguration.UseExtendedDateTimeEditor == true && deadlineDateAttribute.ParsedConfiguration().DateTimeAttributeConfiguration.ShowDaysEditor != false, deadlineDateAttribute?.ParsedConfiguration()?.DateTimeAttributeConfiguration.UseExtendedDateTimeEditor == true && deadlineDateAttribute.ParsedConfiguration().DateTimeAttributeConfiguration.ShowTimeEditor != false, () => _executorsManager.IsReadonly, DateTimePickerFormatStringConverter.Convert(deadlineDateAttribute?.ParsedConfiguration().Format), deadlineDateAttribute?.ParsedConfiguration()?.DateTimeAttributeConfiguration.AllowPastDates ?? true, calendarParams);
        }

        protected override void UpdateExecutor()
        {
            // The manager is invalidated before the base refresh, and IsReadonly is re-announced
            // afterwards, because the executor change can affect the manager's read-only state.
            _executorsManager.Invalidate();
            base.UpdateExecutor();
            NotifyOfPropertyChange(nameof(IsReadonly));
        }

        public bool ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                // Only new items can toggle details; for existing items the setter is silently
                // ignored.
                if (!IsNew)
                    return;

                _showDetails = value;
                NotifyOfPropertyChange(nameof(ShowDetails));
            }
        }

        protected virtual void Apply()
        {
            // Copies the editor's value through the Deadline setter, so the editor update,
            // notifications and OnDeadlineChanged all run.
            Deadline = DateTimeViewModel.Deadline;
            _executorsManager.Invalidate();
        }

        public INUserState UserState
        {
            get
            {
                return _userState;
            }
            set
            {
                _userState = value;
                NotifyOfPropertyChange(nameof(UserState));
            }
        }

        protected void UpdateTask()
        {
            // Returns early when the source object is not a next-generation task, leaving
            // UserState unchanged.
            if (!_sourceTaskObject.IsNextTask())
                return;

            var task = _sourceTaskObject.ToNextTask();
            UserState = task.UserState;
            _executorsManager.Invalidate();
            NotifyOfPropertyChange(nameof(IsReadonly));
        }

        public virtual void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            UpdateTask();
        }

        public string HostId
        {
            get
            {
                // The org unit title serves as the host identifier.
                return _title;
            }
        }

        public void Invalidate()
        {
            Apply();
        }
    }
}
