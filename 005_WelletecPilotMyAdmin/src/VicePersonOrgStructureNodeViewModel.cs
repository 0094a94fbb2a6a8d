/*
 * Tree node for a person acting as vice on an organisation unit. It records at construction
 * whether the person is a permanent vice and keeps IsActiveVise in step with person change
 * notifications. Equality and hash code use Id only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    public class VicePersonOrgStructureNodeViewModel : PersonOrgStructureNodeViewModel, IListener<INPerson>, IDispatchingListener
    {
        public VicePersonOrgStructureNodeViewModel(DPerson person, INOrganisationUnit organisationUnit, AdminOrgStructureNodeViewModel parent, IDatabaseContext databaseContext, IAdminOrgStructureNodesManager nodeSelectionManager, IContextThreadDispatcher dispatcher) : base(person, organisationUnit, parent, databaseContext, nodeSelectionManager, dispatcher)
        {
            // Fixed at construction; later changes to the permanent vice list are not reflected.
            IsPermanentVice = organisationUnit.PermanentVicePersons.Contains(person.Id);
            ValidateIsActiveVicePerson();
        }

        void IListener<INPerson>.Notify(IEnumerable<INPerson> e)
        {
            // Batches without this person, or a null batch, are ignored.
            var currentPerson = e?.FirstOrDefault(x => x.Id.Equals(Person.Id));
            if (currentPerson == null)
                return;
            ValidateIsActiveVicePerson();
        }

        private void ValidateIsActiveVicePerson()
        {
            // When no person is found on the position, IsActiveVise keeps its previous value, yet
            // the change notification is still raised.
            var person = GetPersonOnPosition(OrganisationUnit.Id);
            if (person != null)
                IsActiveVise = person.Login.Equals(Person.Login);
            NotifyOfPropertyChange(nameof(IsActiveVise));
        }


        public bool IsPermanentVice { get; }

        public bool IsActiveVise { get; set; }

        public IContextThreadDispatcher Dispatcher => _dispatcher;
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var vvm = obj as VicePersonOrgStructureNodeViewModel;
            return vvm != null && vvm.Id == Id;
        }
    }
}
