/*
 * Root node that collects groups under a fixed localised title. It reports kind Group and cannot
 * be checked. It builds a group node only for child units of kind Group, and it hides itself
 * whenever none of its children is visible.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot
{
    public class OrgStructureGroupsRootNodeViewModel : OrgStructureNodeViewModel
    {
        public OrgStructureGroupsRootNodeViewModel(INOrganisationUnit organisationUnit,
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool isCheckable,
            bool allowGroups)
            : base(organisationUnit, parent, nodeSelectionManager, repository, checkPositionManager, false, allowGroups)
        {}

        public override string Title
        {
            // The title comes from resources rather than from the wrapped unit; the setter ignores
            // assignments.
            get { return Resources.GroupsNodeTitle; }
            set { }
        }

        public override OrgUnitKind Kind
        {
            get { return OrgUnitKind.Group; }
        }

        public override bool CanBeChecked
        {
            get
            {
                return false;
            }
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Units of any other kind are dropped. For example, child units Department, Group A
            // and Group B yield two group nodes.
            return orgUnits.Where(ou => ou.Kind == OrgUnitKind.Group)
                           .Select(ou => new OrgStructureGroupNodeViewModel(ou, this, _nodeSelectionManager, _repository, _checkPositionManager, _isCheckable));
        }

        protected override bool GetIsVisible()
        {
            var isVisible = base.GetIsVisible();
            // For example, if both group children are hidden, the root is hidden even though its
            // own flag is true. Before children are built, Children is null and the comparison
            // yields false.
            return isVisible && Children?.Any(x => x.IsVisible) == true;
        }
    }
}
