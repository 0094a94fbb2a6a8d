/*
 * Adds nothing to its base: it passes the position id, display name and selected-positions manager
 * straight through to SelectedPositionViewModelBase.
 */
namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.OrgUnitItem
{
    public class OrgUnitItemViewModel : SelectedPositionViewModelBase
    {
        public OrgUnitItemViewModel(int positionId, string positionDisplayName, ISelectedPositionsManager selectedPositionManager)
            : base(positionId, positionDisplayName, selectedPositionManager)
        {
        }
    }
}
