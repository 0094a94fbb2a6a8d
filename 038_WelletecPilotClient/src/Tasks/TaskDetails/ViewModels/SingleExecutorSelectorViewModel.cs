/*
 * Runs a position selector that holds a single executor. After the first selection, picking
 * another position unchecks the current ones and carries the current executor's deadline over to
 * the new pick.
 */
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.TaskDetails.ViewModels
{
    class SingleExecutorSelectorViewModel : TaskExecutorsSelectorViewModel
    {
        /// <summary>
        /// Stays false until the first AddSelectedPosition call finishes, so that call neither
        /// unchecks positions nor overrides its deadline argument.
        /// </summary>
        bool _isLoaded;

        /// <summary>
        /// A null executor becomes a null collection, not an empty array.
        /// </summary>
        public SingleExecutorSelectorViewModel(IContextWrapper context, ExecutorItemInfo executor, int rootOrgUnitId)
            : base(context, executor != null ? new[] { executor } : null, false, rootOrgUnitId)
        {
        }

        protected override void AddSelectedPosition(int positionId, string positionDisplayName, System.DateTime? deadline = null)
        {
            if (_isLoaded)
            {
                var executors = this.Executors.ToList();

                // If an executor is already selected, its deadline replaces the argument, so the
                // new position keeps the old deadline.
                if (executors.Any())
                    deadline = executors[0].Deadline;

                executors.ForEach(x => UncheckPosition(x.PositionId));
            }

            base.AddSelectedPosition(positionId, positionDisplayName, deadline);

            _isLoaded = true;
        }

        protected override bool CanSubmit()
        {
            // Submitting needs both a change and at least one selected position.
            return _isDataChanged && IsAnyPositionSelected();
        }
    }
}
