/*
 * Gives auditors a next-task position view model that takes all of its behaviour from the executor
 * version and adds nothing of its own.
 */
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors
{
    public class NextTaskAuditorViewModel : NextTaskExecutorViewModel
    {
        /// <summary>
        /// Passes every argument unchanged to the base constructor.
        /// </summary>
        public NextTaskAuditorViewModel(int positionId, IProjectionsRepository repository, ISelectedPositionsManager selectedPositionManager)
            : base(positionId, repository, selectedPositionManager)
        {
        }
    }
}
