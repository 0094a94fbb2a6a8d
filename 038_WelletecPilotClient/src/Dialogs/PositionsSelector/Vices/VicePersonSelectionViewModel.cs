/*
 * Holds one position chosen as a vice person, adding nothing to SelectedPositionViewModelBase.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.Vices
{
    public class VicePersonSelectionViewModel : SelectedPositionViewModelBase
    {
        /// <summary>
        /// VicesSelectorViewModel passes itself as the selected-positions manager when creating
        /// these.
        /// </summary>
        public VicePersonSelectionViewModel(int positionId, IProjectionsRepository repository, ISelectedPositionsManager selectedPositionManager) : base(positionId, repository, selectedPositionManager)
        {

        }
    }
}
