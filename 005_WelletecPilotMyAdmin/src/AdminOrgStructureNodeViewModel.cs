/*
 * Shows one organisation unit of an opened database as a tree node whose children and titles are
 * read from the server through the database context. The LoadOrgUnits override turns child ids
 * into units, and CreateChildNodes turns those units into nodes of this same type. Each child gets
 * its parent's context, nodes manager, title flag and dispatcher, so the whole tree shares them.
 * When people change, InvalidatePerson walks down from the node it is called on and raises Title
 * only where the unit's person matches by Id.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A unit of the opened database's organisation structure in MyAdmin's tree: its child units
    /// are read through the database context, and with a combined title a position shows the
    /// person on it.
    /// </summary>
    public class AdminOrgStructureNodeViewModel : OrgStructureNodeViewModel
    {
        protected readonly IDatabaseContext _databaseContext;
        protected readonly bool _isTitleCombined;
        protected readonly IContextThreadDispatcher _dispatcher;

        public AdminOrgStructureNodeViewModel(INOrganisationUnit organisationUnit, AdminOrgStructureNodeViewModel parent,
            IDatabaseContext databaseContext, IAdminOrgStructureNodesManager nodeSelectionManager, bool isTitleCombined,
            IContextThreadDispatcher dispatcher)
            : base(organisationUnit, parent, nodeSelectionManager)
        {
            _databaseContext = databaseContext;
            _isTitleCombined = isTitleCombined;
            _dispatcher = dispatcher;

            // The children are built once the fields they are read with are set.
            Initialize();
        }

        public IAdminOrgStructureNodesManager AdminNodesManager
        {
            // The cast holds because the constructor only accepts an
            // IAdminOrgStructureNodesManager and hands it to the base as the selection manager.
            get { return (IAdminOrgStructureNodesManager)_nodeSelectionManager; }
        }

        public override string Title
        {
            get
            {
                if (!_isTitleCombined)
                    return OrganisationUnit.Title;
                // The unit is read again by Id rather than taken from OrganisationUnit, so every
                // Title read loads the server's units and its people; if the unit is gone, a null
                // person goes to GetTitle.
                return OrganisationUtils.GetTitle(OrganisationUnit, GetPersonOnPosition(OrganisationUnit.Id));
            }
        }

        /// <summary>
        /// Refreshes the titles that show one of the changed people, in this node and below it.
        /// </summary>
        public virtual void InvalidatePerson(HashSet<INPerson> modifiedPersons)
        {
            // Only this node's own title is raised here; each child decides for itself in the loop
            // below.
            if (IsNodeAffectedBy(modifiedPersons))
                NotifyOfPropertyChange(() => Title);

            // With no Children collection there is nothing below to walk.
            if (Children == null)
                return;
            foreach (var child in Children.OfType<AdminOrgStructureNodeViewModel>())
                child.InvalidatePerson(modifiedPersons);
        }

        protected virtual bool IsNodeAffectedBy(HashSet<INPerson> modifiedPersons)
        {
            // People are matched by Id against the unit's Person, so any INPerson object carrying
            // that Id counts; an empty set affects no node.
            return modifiedPersons.Any(x => x.Id == OrganisationUnit.Person);
        }

        protected virtual void OnOrgUnitUpdated(INOrganisationUnit updatedOrgUnit)
        {
            // The new unit is stored first so that the Title raised next is read from it; the sort
            // notice follows for the node's new values.
            OrganisationUnit = updatedOrgUnit;
            NotifyOfPropertyChange(() => Title);
            NotifyOfSortPropertyChanged();
        }

        protected INPerson GetPersonOnPosition(int organisationUnitId)
        {
            var organisationUnit = _databaseContext.GetOrganisationUnit(organisationUnitId);
            if (organisationUnit == null)
                return null;
            DPerson person;
            // People are loaded whole into a dictionary keyed by Id; a unit whose Person Id has no
            // entry gives null.
            return _databaseContext.LoadPeople().TryGetValue(organisationUnit.Person, out person) ? person : null;
        }

        /// <summary>
        /// Children must be a SortedTreeNodesCollection here, or the cast throws
        /// InvalidCastException.
        /// </summary>
        protected void RemoveChildNode(OrgStructureNodeViewModelBase node)
        {
            ((SortedTreeNodesCollection<INodeViewModel>)Children).Remove(node);
        }

        protected override IEnumerable<INOrganisationUnit> LoadOrgUnits(IEnumerable<int> orgUnitsIds)
        {
            // Ids the server no longer has give null and are dropped, so fewer units than ids can
            // come back; ToList runs every lookup now, and each lookup loads the whole unit list.
            return orgUnitsIds.Select(id => _databaseContext.GetOrganisationUnit(id)).Where(x => x != null).ToList();
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Each child points back to this node as its parent; ToList makes the nodes once
            // instead of on every enumeration.
            return orgUnits.Select(x => new AdminOrgStructureNodeViewModel(x, this, _databaseContext, AdminNodesManager,
                _isTitleCombined, _dispatcher)).ToList();
        }
    }
}
