/*
 * A synthetic "Groups" branch under the org-structure root. Its title is a fixed localized
 * resource, it cannot be edited, and it reports the Group kind. It is visible only while it has
 * children. Its children are the group-kind units, each wrapped as a group node.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.MyAdmin.OrgStructureTab.OrgStructure.NodeViewModel.GroupNodes
{
    public class AdminOrgStructureGroupsRootNodeViewModel : AdminOrgStructureNodeViewModel
    {
        public AdminOrgStructureGroupsRootNodeViewModel(
            INOrganisationUnit organisationUnit,
            AdminOrgStructureNodeViewModel parent,
            IDatabaseContext databaseContext,
            IAdminOrgStructureNodesManager nodeSelectionManager,
            bool isTitleCombined,
            IContextThreadDispatcher dispatcher)
            : base(organisationUnit, parent, databaseContext, nodeSelectionManager, isTitleCombined, dispatcher)
        {
        }

        public override string Title
        {
            get => Resources.GroupsNodeTitle;
            // Assignments are ignored, so renaming can never change the resource title.
            set { }
        }

        public override bool IsEditable => false;

        public override OrgUnitKind Kind => OrgUnitKind.Group;

        protected override bool GetIsVisible()
        {
            // An empty groups branch is hidden even when the base logic would show it.
            return base.GetIsVisible() && HasChildren;
        }

        public override void AddChildNode(OrgStructureNodeViewModelBase node)
        {
            base.AddChildNode(node);
            // Visibility is re-evaluated after each add, so adding the first group reveals a
            // hidden branch.
            IsVisible = HasChildren;
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(
            IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Only group-kind units become children here. Other kinds are handled by the regular
            // root node.
            return orgUnits.Where(ou => ou.Kind == OrgUnitKind.Group)
                           .Select(ou => new AdminOrgStructureGroupNodeViewModel(
                                       ou,
                                       this,
                                       _databaseContext,
                                       AdminNodesManager,
                                       _isTitleCombined,
                                       _dispatcher))
                           .ToList();
        }
    }
}
