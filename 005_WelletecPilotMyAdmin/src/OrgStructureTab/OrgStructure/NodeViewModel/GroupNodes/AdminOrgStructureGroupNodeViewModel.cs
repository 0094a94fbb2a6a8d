/*
 * Represents one group in the admin org structure. Its children are the member persons first,
 * followed by nested group nodes. When the group unit is updated, the old and new member id lists
 * are compared. Member nodes are then removed or added in place instead of rebuilding the subtree.
 * After that the children are resorted and the nodes manager is notified. Person data comes from
 * LoadPeople, and ids with no loaded person are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.OrgStructureTab.OrgStructure.NodeViewModel.GroupNodes
{
    public class AdminOrgStructureGroupNodeViewModel : AdminOrgStructureNodeViewModel
    {
        public AdminOrgStructureGroupNodeViewModel(
            INOrganisationUnit organisationUnit,
            AdminOrgStructureNodeViewModel parent,
            IDatabaseContext databaseContext,
            IAdminOrgStructureNodesManager nodeSelectionManager,
            bool isTitleCombined,
            IContextThreadDispatcher dispatcher)
            : base(organisationUnit, parent, databaseContext, nodeSelectionManager, isTitleCombined, dispatcher)
        {
        }

        protected override void OnOrgUnitUpdated(INOrganisationUnit updatedOrgunit)
        {
            // The member list is captured before the base call so the comparison below uses the
            // membership as it was before this update.
            IReadOnlyList<int> originalGroupMembersIds = OrganisationUnit.GroupPersons;
            base.OnOrgUnitUpdated(updatedOrgunit);

            // Example: old members [1, 2, 3] and new members [2, 3, 4] give removingPersons [1]
            // and addingPersons [4]. Except also drops repeated ids.
            List<int> removingPersons = originalGroupMembersIds.Except(updatedOrgunit.GroupPersons).ToList();
            List<int> addingPersons = updatedOrgunit.GroupPersons.Except(originalGroupMembersIds).ToList();
            if (removingPersons.Any())
            {
                // The member nodes are copied once so that removals below do not change the
                // sequence being searched.
                List<GroupMemberOrgStructureNodeViewModel> personNodes =
                    Children.OfType<GroupMemberOrgStructureNodeViewModel>().ToList();
                foreach (int removePersonId in removingPersons)
                {
                    // Every member node carrying this person id is removed, not only the first
                    // match.
                    personNodes.Where(x => x.Person.Id == removePersonId)
                               .ToList()
                               .ForEach(r => RemoveChildNode(r));
                }
            }

            if (addingPersons.Any())
            {
                // People are loaded once for all additions. An added id missing from the result
                // gets no node.
                IReadOnlyDictionary<int, DPerson> loadPeople = _databaseContext.LoadPeople();
                foreach (int addingPerson in addingPersons)
                {
                    if (loadPeople.TryGetValue(addingPerson, out DPerson p))
                    {
                        AddChildNode(new GroupMemberOrgStructureNodeViewModel(
                                         p,
                                         OrganisationUnit,
                                         this,
                                         _databaseContext,
                                         AdminNodesManager,
                                         _dispatcher));
                    }
                }
            }

            // New member nodes are appended at the end, so a resort is needed to restore display
            // order.
            ResortChildren();
            AdminNodesManager.OnNodeUpdated(this);
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(
            IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Members are resolved in GroupPersons order. Ids that have no loaded person are
            // dropped silently.
            IReadOnlyDictionary<int, DPerson> people = _databaseContext.LoadPeople();
            List<DPerson> personList = new List<DPerson>();
            foreach (int personId in OrganisationUnit.GroupPersons)
            {
                if (people.TryGetValue(personId, out DPerson person))
                {
                    personList.Add(person);
                }
            }

            // Persons come before nested groups. The passed org units are wrapped as group nodes
            // without any kind filter.
            List<OrgStructureNodeViewModelBase> result = new List<OrgStructureNodeViewModelBase>();
            result.AddRange(personList.Select(p => new GroupMemberOrgStructureNodeViewModel(
                                                  p,
                                                  OrganisationUnit,
                                                  this,
                                                  _databaseContext,
                                                  AdminNodesManager,
                                                  _dispatcher)));
            result.AddRange(orgUnits.Select(g => new AdminOrgStructureGroupNodeViewModel(
                                                g,
                                                this,
                                                _databaseContext,
                                                AdminNodesManager,
                                                _isTitleCombined,
                                                _dispatcher)));
            return result;
        }
    }
}
