/*
 * Builds the children of the org-structure root node. Non-group units become ordinary admin nodes.
 * Group units are left out here and are reached instead through one groups root node, which is
 * appended after them. That groups node wraps this node's own organisation unit and does its own
 * filtering for groups.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.OrgStructureTab.OrgStructure.NodeViewModel.GroupNodes;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.MyAdmin.OrgStructureTab.OrgStructure.NodeViewModel
{
    public class AdminOrgStructureRootNodeViewModel : AdminOrgStructureNodeViewModel
    {
        public AdminOrgStructureRootNodeViewModel(
            INOrganisationUnit organisationUnit,
            AdminOrgStructureNodeViewModel parent,
            IDatabaseContext databaseContext,
            IAdminOrgStructureNodesManager nodeSelectionManager,
            bool isTitleCombined,
            IContextThreadDispatcher dispatcher)
            : base(organisationUnit, parent, databaseContext, nodeSelectionManager, isTitleCombined, dispatcher)
        {
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(
            IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Groups are excluded here because they appear only under the separate groups branch
            // added below.
            var children =
                orgUnits.Where(ou => ou.Kind != OrgUnitKind.Group)
                        .Select(ou => new AdminOrgStructureNodeViewModel(
                                ou,
                                this,
                                _databaseContext,
                                AdminNodesManager,
                                _isTitleCombined,
                                _dispatcher))
                        .ToList();

            // Children is checked so that a rebuild does not add a second groups branch. When
            // Children is still null, as on the first build, the groups node is always appended.
            if (Children?.FirstOrDefault(x => x is AdminOrgStructureGroupsRootNodeViewModel) == null)
            {
                children.Add(new AdminOrgStructureGroupsRootNodeViewModel(
                                 OrganisationUnit,
                                 this,
                                 _databaseContext,
                                 AdminNodesManager,
                                 _isTitleCombined,
                                 _dispatcher));
            }

            return children;
        }
    }
}
