/*
 * A person node representing a group member. Equality and the hash code use only Id, so two member
 * nodes with the same Id count as equal in collections.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.OrgStructureTab.OrgStructure.NodeViewModel.GroupNodes
{
    public class GroupMemberOrgStructureNodeViewModel : PersonOrgStructureNodeViewModel
    {
        public GroupMemberOrgStructureNodeViewModel(
            DPerson person,
            INOrganisationUnit organisationUnit,
            AdminOrgStructureNodeViewModel parent,
            IDatabaseContext databaseContext,
            IAdminOrgStructureNodesManager nodeSelectionManager,
            IContextThreadDispatcher dispatcher)
            : base(person, organisationUnit, parent, databaseContext, nodeSelectionManager, dispatcher)
        {
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var node = obj as GroupMemberOrgStructureNodeViewModel;
            // `as` yields null for objects of any other type, so those never compare equal.
            return node != null && node.Id == Id;
        }
    }
}
