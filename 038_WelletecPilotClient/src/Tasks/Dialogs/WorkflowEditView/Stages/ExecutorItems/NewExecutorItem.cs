/*
 * Placeholder row used for adding a new executor. Its data properties return fixed values
 * (position int.MinValue, nulls, state Active), and its setters discard input. Visibility comes
 * from a supplied function, which defaults to always true, and Invalidate raises IsVisible so
 * bindings query it again.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems
{
    using System;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;

    class NewExecutorItem : ExecutorItemBase
    {
        private readonly Func<bool> _isVisibleFunc;

        public NewExecutorItem(IExecutorsManager executorsManager) : this(executorsManager, () => true)
        {
        }

        public NewExecutorItem(IExecutorsManager executorsManager, Func<bool> isVisibleFunc) : base(executorsManager)
        {
            _isVisibleFunc = isVisibleFunc;
        }

        /// <summary>
        /// With the base Equals, every placeholder equals every other placeholder, and equals a
        /// real row only if that row's position is int.MinValue.
        /// </summary>
        public override int ExecutorPositionId
        {
            get => int.MinValue;
            protected set { }
        }

        public override string Title
        {
            get => null;
            protected set { }
        }

        public override string PersonName
        {
            get => null;
            protected set { }
        }

        public TaskExecutorViewModel Executor => null;

        public override State State
        {
            get => State.Active;
            protected set { }
        }

        public override DateTime? Deadline
        {
            get => null;
            set { }
        }

        public override DateTime? DateOfCompletion
        {
            get => null;
            set { }
        }

        public string Role
        {
            get => null;
            set { }
        }

        /// <summary>
        /// The function is called on every read, so the value changes only when bindings re-read
        /// it, for example after Invalidate.
        /// </summary>
        public bool IsVisible => _isVisibleFunc();

        public void Invalidate()
        {
            NotifyOfPropertyChange(nameof(IsVisible));
        }
    }
}
