/*
 * Abstract base for executor rows, shared by the real ExecutorItem and the NewExecutorItem
 * placeholder. It keeps a non-null IExecutorsManager and a TimeSelected flag, and declares the
 * row's data properties. Equality and hashing depend only on ExecutorPositionId.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    using System;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.VisualElements.Tools;

    public abstract class ExecutorItemBase : PropertyChangedBase
    {
        private readonly IExecutorsManager _executorsManager;

        /// <summary>
        /// Subclasses that write this field directly skip the TimeSelected change notification.
        /// </summary>
        protected bool _timeSelected;

        protected ExecutorItemBase(IExecutorsManager executorsManager)
        {
            if (executorsManager == null)
            {
                throw new ArgumentNullException(nameof(executorsManager));
            }

            _executorsManager = executorsManager;
        }

        public bool TimeSelected
        {
            get { return _timeSelected; }
            set
            {
                _timeSelected = value;
                NotifyOfPropertyChange(nameof(TimeSelected));
            }
        }

        public IExecutorsManager ExecutorsManager => _executorsManager;

        public abstract int ExecutorPositionId { get; protected set; }

        public abstract string Title { get; protected set; }

        public abstract string PersonName { get; protected set; }

        public abstract State State { get; protected set; }

        public abstract DateTime? Deadline { get; set; }

        public abstract DateTime? DateOfCompletion { get; set; }

        /// <summary>
        /// Two rows are equal whenever their position ids match, even across subclasses or with
        /// different deadlines. Placeholders all report int.MinValue, so they equal one another.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ExecutorItemBase item)
            {
                return item.ExecutorPositionId == ExecutorPositionId;
            }

            return false;
        }

        /// <summary>
        /// Hashes the same single value Equals compares, so equal items hash alike in sets and
        /// dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return ExecutorPositionId.GetHashCode();
        }
    }
}
