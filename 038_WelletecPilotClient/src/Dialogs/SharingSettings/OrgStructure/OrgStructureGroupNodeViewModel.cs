/*
 * Tree nodes for the groups branch of the organisation tree. The groups root shows a fixed title,
 * cannot be ticked, and turns only its group units into group nodes. Each group node can be ticked
 * and lists as children the people whose keys appear in the group's GroupPersons. Member nodes are
 * untickable leaves that stand for one person inside one group.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Core;

#endregion

namespace Welletec.Pilot.Client.Dialogs.SharingSettings.OrgStructure
{
    public class OrgStructureGroupsRootNodeViewModel : OrgStructureNodeViewModel
    {
        public OrgStructureGroupsRootNodeViewModel(INOrganisationUnit organisationUnit,
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool isCheckable)
            : base(organisationUnit, parent, nodeSelectionManager, repository, checkPositionManager, false)
        {
        }

        public override string Title
        {
            get { return Resources.GroupsNodeTitle; }
            // The setter ignores its value, so the title is always the resource text.
            set { }
        }

        public override OrgUnitKind Kind
        {
            get { return OrgUnitKind.Group; }
        }

        public override bool CanBeChecked
        {
            get { return false; }
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Only group units become children; the ordinary node skips groups, so each group
            // appears only under this branch.
            return orgUnits.Where(ou => ou.Kind == OrgUnitKind.Group).Select(ou => new OrgStructureGroupNodeViewModel(ou, this, _nodeSelectionManager, _repository, _checkPositionManager, _isCheckable));
        }

        protected override bool GetIsVisible()
        {
            // Besides the base rule, the branch is hidden when it has no children or none of them
            // is visible.
            return base.GetIsVisible() && Children != null && Children.Any(x => x.IsVisible);
        }
    }

    public class OrgStructureGroupNodeViewModel : OrgStructureNodeViewModel
    {
        public OrgStructureGroupNodeViewModel(INOrganisationUnit organisationUnit,
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool isCheckable)
            : base(organisationUnit, parent, nodeSelectionManager, repository, checkPositionManager, false)
        {
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Ignores the units passed in and builds children from the repository's people
            // instead. Each person whose key is in GroupPersons becomes a member node that shares
            // this group's unit, and ToList fixes that set at creation time.
            return _repository.GetPeople().Where(x => OrganisationUnit.GroupPersons.Contains(x.Key)).Select(x => x.Value).Select(p => new OrgStructureGroupMemberNodeViewModel(p, OrganisationUnit, this, _nodeSelectionManager, _repository, _checkPositionManager, _isCheckable, false)).ToList();
        }

        public override bool CanBeChecked
        {
            get { return true; }
        }
    }

    public class OrgStructureGroupMemberNodeViewModel : OrgStructureNodeViewModel
    {
        private readonly INPerson _person;

        public OrgStructureGroupMemberNodeViewModel(INPerson person,
            INOrganisationUnit organisationUnit,
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool isCheckable, bool showOnlyAssigned)
            : base(organisationUnit, parent, nodeSelectionManager, repository, checkPositionManager, showOnlyAssigned)
        {
            _person = person;
        }

        public override int Id
        {
            // Combines the group id with the person id, so one person in two groups gets two
            // separate ids for tick tracking.
            get { return OrganisationUtils.GetPersonSubnodeId(OrganisationUnit.Id, _person.Id); }
        }

        public override System.Windows.Media.ImageSource Icon
        {
            get { return Icons.Instance.UserProfileIcon; }
        }

        public override string Title
        {
            get { return _person.DisplayName; }
            set { }
        }

        public override OrgUnitKind Kind
        {
            // Every member of one group has this kind and the group's unit, so the comparer rates
            // them as equal.
            get { return OrgUnitKind.Group; }
        }

        public override bool CanBeChecked
        {
            get { return false; }
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // A person node is always a leaf.
            return new List<OrgStructureNodeViewModelBase>();
        }
    }
}
