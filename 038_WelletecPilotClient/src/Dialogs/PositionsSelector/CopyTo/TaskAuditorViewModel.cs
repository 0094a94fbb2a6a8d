/*
 * Defines an auditor entry for position selection as a task executor view model built from a
 * position id and display name.
 */
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.CopyTo
{
    public class TaskAuditorViewModel : TaskExecutorViewModel
    {
        /// <summary>
        /// Passes null for both middle base arguments.
        /// </summary>
        public TaskAuditorViewModel(int positionId, string positionDisplayName, ISelectedPositionsManager selectedPositionManager)
            : base(positionId, positionDisplayName, null, null, selectedPositionManager)
        {
        }
    }
}
