/*
 * A list item for an org unit that adds nothing to SelectedPositionViewModelBase; it always uses
 * the repository-backed base constructor, which looks up the position and the person on it.
 */
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector
{
    public class OrgUnitItemViewModel : SelectedPositionViewModelBase
    {
        public OrgUnitItemViewModel(int positionId, IProjectionsRepository repository, ISelectedPositionsManager selectedPositionManager)
            : base(positionId, repository, selectedPositionManager)
        {
        }
    }
}
