using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A node of MyAdmin's organisation structure tree; its children are kept in the order of
    /// OrgStructureNodeViewModelComparer.
    /// </summary>
    public abstract class OrgStructureNodeViewModel : OrgStructureNodeViewModelBase
    {
        protected OrgStructureNodeViewModel(INOrganisationUnit organisationUnit, OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager)
            : base(organisationUnit, parent, nodeSelectionManager, OrgStructureNodeViewModelComparer.Instance, true)
        {
        }
    }
}
