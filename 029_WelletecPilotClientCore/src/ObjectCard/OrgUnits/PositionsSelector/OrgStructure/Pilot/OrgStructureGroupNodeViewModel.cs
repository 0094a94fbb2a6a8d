/*
 * Tree node for a group unit. Its children are nested group nodes built from the loaded child
 * units, followed by one member node for each person in the repository whose key appears in the
 * group's GroupPersons. Unlike the base rule, a group node can always be checked.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot
{
    public class OrgStructureGroupNodeViewModel : OrgStructureNodeViewModel
    {
        public OrgStructureGroupNodeViewModel(INOrganisationUnit organisationUnit, 
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool isCheckable)
            : base(organisationUnit, parent, nodeSelectionManager, repository, checkPositionManager, false, true)
        {}

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Members are picked by scanning every person in the repository for keys listed in
            // GroupPersons, so an id without a matching person yields no node. ToList builds the
            // nodes immediately.
            var groupMemberNodeViewModels = _repository
                .GetPeople()
                .Where(x => OrganisationUnit.GroupPersons.Contains(x.Key))
                .Select(x => x.Value)
                .Select(p => new OrgStructureGroupMemberNodeViewModel(p, OrganisationUnit, this, _nodeSelectionManager, _repository, _checkPositionManager, _isCheckable, false))
                .ToList();

            // Each loaded child unit becomes another group node, with no kind filter at this
            // level. The sequence is lazy and is built inside AddRange below.
            var groupViewModels = orgUnits.Select(x => new OrgStructureGroupNodeViewModel(x, this,
                _nodeSelectionManager, _repository, _checkPositionManager, _isCheckable));

            var collection = new List<OrgStructureNodeViewModelBase>();
            // Nested groups come before members in this list; the order shown in the tree is then
            // up to the sorted child collection and its comparer.
            collection.AddRange(groupViewModels);
            collection.AddRange(groupMemberNodeViewModels);

            return collection;
        }

        public override bool CanBeChecked
        {
            get
            {
                // Overrides the base rule, which allows only positions and departments, and only
                // when the config enables them.
                return true;
            }
        }
    }
}
