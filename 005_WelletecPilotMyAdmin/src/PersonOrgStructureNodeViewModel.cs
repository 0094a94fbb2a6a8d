/*
 * Represents a single person as a leaf node under an organisation unit in the admin org-structure
 * tree. Its Id and Title come from the person and unit, and it is read-only in the tree. When
 * persons change, it takes the matching updated person by Id and refreshes its Title. When its
 * unit changes, it stores the new unit, raises change notifications and reports itself to the
 * nodes manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.MyAdmin
{
    public abstract class PersonOrgStructureNodeViewModel : AdminOrgStructureNodeViewModel
    {
        public bool IsPermanent;

        public INPerson Person { get; private set; }

        protected PersonOrgStructureNodeViewModel(DPerson person, INOrganisationUnit organisationUnit, AdminOrgStructureNodeViewModel parent, 
            IDatabaseContext databaseContext, IAdminOrgStructureNodesManager nodeSelectionManager, IContextThreadDispatcher dispatcher)
            : base(organisationUnit, parent, databaseContext, nodeSelectionManager, false, dispatcher)
        {
            Person = person;
        }

        public override int Id
        {
            // Combines the unit's Id with the person's Id rather than using the person's Id alone.
            get { return OrganisationUtils.GetPersonSubnodeId(OrganisationUnit.Id, Person.Id); }
        }

        public override string Title
        {
            get { return OrganisationUtils.GetActualDisplayName(Person); }
            // Assignments are ignored, so Title always follows Person.
            set { }
        }

        public override bool IsEditable
        {
            get { return false; }
        }

        protected override void Initialize()
        {
            // Starts with an empty child collection.
            InitChildren(new TreeNodesCollection<ITreeNode>(this));
        }

        protected override void OnOrgUnitUpdated(INOrganisationUnit updatedOrgUnit)
        {
            // The unit is replaced before notifying, so handlers read the updated unit.
            _organisationUnit = updatedOrgUnit;
            NotifyOfAllPropertiesChanged();
            AdminNodesManager.OnNodeUpdated(this);
        }

        protected override bool IsNodeAffectedBy(HashSet<INPerson> modifiedPersons)
        {
            // Uses the set's own equality, whereas InvalidatePerson matches by Id.
            return modifiedPersons.Contains(Person);
        }

        public override void InvalidatePerson(HashSet<INPerson> modifiedPersons)
        {
            // Matching by Id lets a new instance of the same person replace the stored one, and
            // the first match wins if several share that Id.
            var modifiedPerson = modifiedPersons.FirstOrDefault(x => x.Id == Person.Id);
            if (modifiedPerson != null)
            {
                Person = modifiedPerson;
                NotifyOfPropertyChange(() => Title);
            }

            // Runs whether or not a match was found.
            base.InvalidatePerson(modifiedPersons);
        }

        public override string ToString()
        {
            return GetType().Name + ": " + Title;
        }
    }
}
