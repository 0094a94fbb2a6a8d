/*
 * A concrete org-unit item over the shared base; the second constructor stores the position id
 * first and then calls UpdateExecutor, so that call sees the given position.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    public class OrgUnitItem : OrgUnitItemBase
    {
        public OrgUnitItem(IProjectionsRepository repository, IOrgUnitsListManager orgUnitsListManager) : base(repository, orgUnitsListManager)
        {
        }

        public OrgUnitItem(IProjectionsRepository repository, IOrgUnitsListManager orgUnitsListManager, int positionId) : base(repository, orgUnitsListManager)
        {
            _positionId = positionId;
            // Must come after the assignment above, or UpdateExecutor would run without the
            // position id.
            UpdateExecutor();
        }
    }
}
