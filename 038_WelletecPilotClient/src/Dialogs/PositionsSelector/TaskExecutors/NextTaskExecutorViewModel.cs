/*
 * Executor row for next-task position selection that adds nothing to OrgUnitItemViewModel and is
 * the base for the workflow executor rows built by the workflow selector.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors
{
    public class NextTaskExecutorViewModel : OrgUnitItemViewModel
    {
        public NextTaskExecutorViewModel(int positionId, 
            IProjectionsRepository repository,
            ISelectedPositionsManager selectedPositionManager
            ) : base(positionId, repository, selectedPositionManager)
        {
           
        }
    }
}
