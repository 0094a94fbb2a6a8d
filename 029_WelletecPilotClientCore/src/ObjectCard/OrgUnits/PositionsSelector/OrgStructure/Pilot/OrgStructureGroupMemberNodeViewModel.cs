/*
 * Tree node for one person listed under a group. OrganisationUnit holds the group's unit, and the
 * INPerson supplies the title and the user icon. It reports kind Group, cannot be checked, and
 * building its children yields none.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot
{
    public class OrgStructureGroupMemberNodeViewModel : OrgStructureNodeViewModel
    {
        private readonly INPerson _person;

        public OrgStructureGroupMemberNodeViewModel(INPerson person, INOrganisationUnit organisationUnit,
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool isCheckable,
            bool showOnlyAssigned)
            : base(organisationUnit, parent, nodeSelectionManager, repository, checkPositionManager, showOnlyAssigned, true)
        {
            _person = person;
        }

        public override int Id
        {
            // Id is derived from both the group unit's id and the person's id, and the base Equals
            // and GetHashCode compare this value instead of the group's Id.
            get { return OrganisationUtils.GetPersonSubnodeId(OrganisationUnit.Id, _person.Id); }
        }

        public override ImageSource Icon
        {
            get { return Icons.Instance.UserProfileIcon; }
        }

        public override string Title
        {
            get { return _person.DisplayName; }
            // Assignments are ignored here instead of throwing as in the base.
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
            // Returns an empty list whatever units were loaded, so a member node never builds
            // children.
            return new List<OrgStructureNodeViewModelBase>();
        }
    }
}
