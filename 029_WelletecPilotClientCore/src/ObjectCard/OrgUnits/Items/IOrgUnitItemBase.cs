/*
 * Declares what each org-unit item exposes: a new-item flag, its organisation unit, its position
 * id and a reference to its list manager.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items
{
    public interface IOrgUnitItemBase
    {
        bool IsNew { get; }
        INOrganisationUnit OrganisationUnit { get; }
        int PositionId { get; }
        IOrgUnitsListManager OrgUnitsListManager { get; }
    }
}
