/*
 * The base for org-unit list entries. It holds one position id and gets from the projections
 * repository the unit, its title, and the active person's name and id, raising a property change
 * for each. UpdateExecutor does this loading and runs again on every person notification the item
 * receives as a listener. Identity is per instance, through a Guid made in the constructor.
 */
using System;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items
{
    public abstract class OrgUnitItemBase : PropertyChangedBase, IOrgUnitItemBase, IListener<INPerson>, IDispatchingListener
    {
        protected int _positionId;
        /// <summary>
        /// -1 means no active person on the position; UpdateExecutor sets it back to this when none
        /// is found.
        /// </summary>
        private int _personId = -1;
        private string _personName;
        private string _tooltip;
        protected string _title;
        private bool _isNew;

        protected readonly IProjectionsRepository _repository;
        private INOrganisationUnit _organisationUnit;
        /// <summary>
        /// New for each instance, so two items with the same position in the same list still differ
        /// under Equals.
        /// </summary>
        private readonly Guid _itemGuid;
        private readonly IContextThreadDispatcher _dispatcher;

        protected OrgUnitItemBase(IProjectionsRepository repository, IOrgUnitsListManager orgUnitsListManager, IContextThreadDispatcher dispatcher)
        {
            _itemGuid = Guid.NewGuid();
            _dispatcher = dispatcher;
            // A null repository or list manager throws ArgumentNullException; the dispatcher is
            // not checked.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            OrgUnitsListManager = orgUnitsListManager ?? throw new ArgumentNullException(nameof(orgUnitsListManager));
        }

        public IContextThreadDispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
        }

        public IOrgUnitsListManager OrgUnitsListManager { get; protected set; }

        public virtual string Title
        {
            get { return _title; }
            protected set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public virtual bool IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                NotifyOfPropertyChange(nameof(IsNew));
            }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            protected set
            {
                _tooltip = value;
                NotifyOfPropertyChange(nameof(Tooltip));
            }
        }

        public virtual string PersonName
        {
            get { return _personName; }
            protected set
            {
                _personName = value;
                NotifyOfPropertyChange(nameof(PersonName));
            }
        }

        public virtual int PersonId
        {
            get { return _personId; }
            protected set
            {
                _personId = value;
                NotifyOfPropertyChange(nameof(PersonId));
            }
        }

        public INOrganisationUnit OrganisationUnit
        {
            get { return _organisationUnit; }
            protected set
            {
                _organisationUnit = value;
                NotifyOfPropertyChange(nameof(OrganisationUnit));
            }
        }

        public virtual int PositionId
        {
            get { return _positionId; }
            protected set
            {
                _positionId = value;
                NotifyOfPropertyChange(nameof(PositionId));
            }
        }

        public void Notify(IEnumerable<INPerson> e)
        {
            // Any person notification reloads this item, whichever persons it lists.
            UpdateExecutor();
        }

        protected virtual void UpdateExecutor()
        {
            var orgUnits = _repository.GetOrganisationUnits();
            // Reads _positionId directly, so a subclass that overrides PositionId does not change
            // which unit is loaded.
            OrganisationUnit = _repository.GetOrganisationUnit(_positionId);
            var person = _repository.GetPersonOnOrganisationUnit(OrganisationUnit.Id, PersonOnPositionKind.Active);
            Title = OrganisationUtils.GetTitle(OrganisationUnit, person);
            // With no active person, the name falls back to the title and PersonId to -1, so the
            // item still shows text.
            PersonName = person?.DisplayName ?? Title;
            PersonId = person?.Id ?? -1;
        }

        public virtual IDropTarget DropTarget => null;

        public override bool Equals(object obj)
        {
            var other = obj as OrgUnitItemBase;
            // All three must match; because of the Guid, an item is equal only to itself, and the
            // position and list manager id are checked as well.
            return other != null && other._itemGuid == _itemGuid &&
                   other.PositionId == PositionId && other.OrgUnitsListManager.Id == OrgUnitsListManager.Id;
        }

        public override int GetHashCode()
        {
            // Combines the position id, the list manager id and the Guid, the fields Equals compares.
            // The result can be negative, which is still a valid hash.
            unchecked
            {
                return ((PositionId.GetHashCode() * 397) ^ OrgUnitsListManager.Id.GetHashCode()) * 397 ^ _itemGuid.GetHashCode();
            }
        }

        public override string ToString()
        {
            // Returns null while no title has been loaded.
            return Title;
        }
    }
}
