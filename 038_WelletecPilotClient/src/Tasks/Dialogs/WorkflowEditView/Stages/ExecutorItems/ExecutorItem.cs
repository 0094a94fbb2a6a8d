/*
 * View model for one executor row in a workflow stage. It holds the executor's position, title,
 * person name, deadline, state and read-only flags, and refreshes them from the projections
 * repository. An item is built either from a position id, for a newly added executor, or from an
 * existing task object whose attributes UpdateTask reads. The item subscribes to repository
 * notifications, and each one re-reads person or task data. Deadline changes are pushed into a
 * lazily created DateTimeViewModel and reported to the IExecutorsManager. The date editor in turn
 * calls Invalidate, which copies its deadline back through Apply.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    public class ExecutorItem : ExecutorItemBase, IListener<INPerson>, IObjectsListener, IDateTimeInvalidator
    {
        /// <summary>
        /// Key of the task attribute whose string value DeadlineSplit.Parse reads as a relative
        /// deadline.
        /// </summary>
        private const string TaskRelativeDeadlineAttribute = "TaskRelativeDeadline f28eafc7-63cc-4c46-be2f-cabc76cdd4dd";

        /// <summary>
        /// Stays null for items built from a position id. UpdateTask dereferences it without a
        /// check.
        /// </summary>
        protected readonly IObject _sourceTaskObject;

        protected readonly IProjectionsRepository _repository;
        protected readonly IExecutorsManager _executorsManager;

        protected int _executorPositionId;
        protected string _title;
        protected DateTime? _deadline;
        protected State _state;
        protected DateTime? _dateOfCompletion;

        private bool _showDetails;
        /// <summary>
        /// UpdateTask writes this field directly, which skips the setter's OnStageDeadlineChanged
        /// call and change notification.
        /// </summary>
        private bool _isRelativeDeadline;
        private string _personName;
        private INOrganisationUnit _organisationUnit;
        private DateTimeViewModel _dateTimeViewModel;
        /// <summary>
        /// This is only the explicit flag; the IsReadonly getter also takes State into account.
        /// </summary>
        private bool _isReadonly;

        // The repository notifies on its own thread (IObjectsListener).
        public IContextThreadDispatcher Dispatcher => null;

        /// <summary>
        /// The base constructor runs first and rejects a null executorsManager before the
        /// repository check here. The item then subscribes itself to repository notifications.
        /// </summary>
        protected ExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager) : base (executorsManager)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            _repository = repository;
            _executorsManager = executorsManager;
            repository.Subscribe(this);
        }

        /// <summary>
        /// The position id must be stored before UpdateExecutor, which resolves the organisation
        /// unit from it.
        /// </summary>
        public ExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int executorPositionId) : this (repository, executorsManager)
        {
            _executorPositionId = executorPositionId;

            UpdateExecutor();
        }

        /// <summary>
        /// The Deadline setter is used here, so building the item already creates the
        /// DateTimeViewModel and calls OnExecutorChanged.
        /// </summary>
        public ExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager, int executorPositionId, DateTime? deadline) : this(repository, executorsManager, executorPositionId)
        {
            Deadline = deadline;
        }

        /// <summary>
        /// The item subscribes to changes of this one object. UpdateTask runs before UpdateExecutor
        /// because it sets ExecutorPositionId, which UpdateExecutor then reads.
        /// </summary>
        public ExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager, IObject sourceTaskObject) : this(repository, executorsManager)
        {
            if (sourceTaskObject == null)
            {
                throw new ArgumentNullException(nameof(sourceTaskObject));
            }

            _sourceTaskObject = sourceTaskObject;

            repository.Subscribe(new [] { _sourceTaskObject.Id }, this);

            UpdateTask();
            UpdateExecutor();
        }

        public override string Title
        {
            get { return _title; }
            protected set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public INOrganisationUnit OrganisationUnit
        {
            get { return _organisationUnit; }
            protected set
            {
                _organisationUnit = value;
                NotifyOfPropertyChange(nameof(OrganisationUnit));
            }
        }

        /// <summary>
        /// Assigning the current value does nothing. A real change tells the manager the stage
        /// deadline changed before raising the property change.
        /// </summary>
        public bool IsRelativeDeadline
        {
            get { return _isRelativeDeadline; }
            set
            {
                if (value == _isRelativeDeadline)
                {
                    return;
                }

                _isRelativeDeadline = value;

                _executorsManager.OnStageDeadlineChanged();

                NotifyOfPropertyChange(nameof(IsRelativeDeadline));
            }
        }

        public override string PersonName
        {
            get { return _personName; }
            protected set
            {
                _personName = value;
                NotifyOfPropertyChange(nameof(PersonName));
            }
        }

        public override State State
        {
            get { return _state; }
            protected set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment, even of the same value, updates the
        /// editor, raises the change and calls OnExecutorChanged. The first assignment also creates
        /// the DateTimeViewModel.
        /// </summary>
        public override DateTime? Deadline
        {
            get { return _deadline; }
            set
            {
                _deadline = value;
                DateTimeViewModel.Update(_deadline);
                NotifyOfPropertyChange(nameof(Deadline));
                _executorsManager.OnExecutorChanged(this);
            }
        }

        public override DateTime? DateOfCompletion
        {
            get { return _dateOfCompletion; }
            set
            {
                _dateOfCompletion = value;
                NotifyOfPropertyChange(nameof(DateOfCompletion));
            }
        }

        public override int ExecutorPositionId
        {
            get { return _executorPositionId; }
            protected set
            {
                _executorPositionId = value;
                NotifyOfPropertyChange(nameof(ExecutorPositionId));
            }
        }

        /// <summary>
        /// Read-only when the flag is set or the state is anything other than Active. For example,
        /// with the flag false and State Completed this returns true. The setter stores only the
        /// flag.
        /// </summary>
        public bool IsReadonly
        {
            get { return _isReadonly || State != State.Active; }
            set
            {
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        /// <summary>
        /// Exposes only the explicit flag, whatever the state.
        /// </summary>
        public bool IsRoleReadonly => _isReadonly;

        /// <summary>
        /// Created on first access with the current deadline and this item as invalidator. Its
        /// read-only function asks the manager's IsReadonly, not this item's.
        /// </summary>
        public DateTimeViewModel DateTimeViewModel 
            => _dateTimeViewModel ?? (_dateTimeViewModel = new DateTimeViewModel(_deadline, this, LocalizationResources.TaskDeadlineEditorCaption, () => _executorsManager.IsReadonly, false));

        /// <summary>
        /// Subclasses override this to mark agreement rows.
        /// </summary>
        public virtual bool IsAgreementTask => false;

        /// <summary>
        /// Invalidates the manager, resolves the unit for the position and the person on that unit,
        /// and builds the title from both. When no person is found, PersonName falls back to the
        /// title. It ends by raising IsReadonly.
        /// </summary>
        private void UpdateExecutor()
        {
            _executorsManager.Invalidate();

            OrganisationUnit = _repository.GetOrganisationUnit(_executorPositionId);

            var person = _repository.GetPersonOnOrganisationUnit(OrganisationUnit.Id);
            Title = OrganisationUtils.GetTitle(OrganisationUnit, person);

            var personName = Title;
            if (person != null)
            {
                personName = person.DisplayName;
            }

            PersonName = personName;

            NotifyOfPropertyChange(nameof(IsReadonly));
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                _showDetails = value;
                NotifyOfPropertyChange(nameof(ShowDetails));
            }
        }

        /// <summary>
        /// Goes through the Deadline setter, so the manager is notified of the executor change, and
        /// then invalidates the manager.
        /// </summary>
        protected virtual void Apply()
        {
            Deadline = DateTimeViewModel.Deadline;
            _executorsManager.Invalidate();
        }

        /// <summary>
        /// Does nothing unless the object is a task. A relative deadline is used only when the task
        /// is Active, has the attribute and Parse returns non-null; otherwise the absolute
        /// DeadlineDate is used.
        /// </summary>
        protected void UpdateTask()
        {
            if (!_sourceTaskObject.IsTask())
            {
                return;
            }

            var task = _sourceTaskObject.ToTask();
            ExecutorPositionId = task.GetExecutorPosition();
            // A null attribute value passes null to DeadlineSplit.Parse.
            var relSplit = task.State == State.Active && task.Attributes.ContainsKey(TaskRelativeDeadlineAttribute)
                ? DeadlineSplit.Parse(task.Attributes[TaskRelativeDeadlineAttribute]?.StrValue)
                : null;

            if (relSplit != null)
            {
                _isRelativeDeadline = true;
                // The deadline is recomputed from the parsed split on every UpdateTask call, so
                // each object notification can move it.
                var newDeadline = DeadlineSplitCalculator.GetNewDeadlineFromNow(relSplit);

                // ToLocalTime treats a DateTime of Unspecified kind as UTC and returns a Local one
                // unchanged.
                Deadline = newDeadline.ToLocalTime();
            }
            else
            {
                Deadline = task.DeadlineDate.ToLocalTime();
            }

            // The state is set after the deadline, so the OnExecutorChanged call made by the
            // Deadline setter still sees the previous state.
            State = _sourceTaskObject.ToTask().State;
            _executorsManager.Invalidate();
            NotifyOfPropertyChange(nameof(IsReadonly));
        }

        /// <summary>
        /// Any person notification re-resolves the executor, whichever persons changed.
        /// </summary>
        public void Notify(System.Collections.Generic.IEnumerable<INPerson> e)
        {
            UpdateExecutor();
        }

        /// <summary>
        /// Any object notification reruns UpdateTask regardless of the ids or notification type
        /// received. Subclasses may override this.
        /// </summary>
        public virtual void Notify(System.Collections.Generic.IEnumerable<Guid> ids, NotificationType notificationType)
        {
            UpdateTask();
        }

        /// <summary>
        /// The validator is identified by the current title.
        /// </summary>
        public string ValidatorId => _title;

        /// <summary>
        /// Callback from the date editor that copies its deadline into the item through Apply.
        /// </summary>
        public void Invalidate()
        {
            Apply();
        }

        public void OnStageDeadlineChanged()
        {
        }
    }
}
