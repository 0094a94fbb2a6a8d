/*
 * Wraps one AccessRecord so a sharing-settings editor can bind to it and change its access fields
 * one at a time. The editable access properties route their setters through SetPropertyValue. It
 * runs a private helper that reads the record's Access, changes one field and assigns it back,
 * then compares the edited record with OriginalAccessRecord to move State between Unmodified and
 * Modified. The titles for the position, the adding person and the inheritance source are looked
 * up from the repository once, in the constructor, and are never refreshed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Access;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.SharingSettings
{
    /// <summary>
    /// Wraps one AccessRecord for editing. A copy of its starting values decides whether State
    /// reads as Unmodified or Modified.
    /// </summary>
    public class AccessRecordViewModel : VisualElements.Tools.PropertyChangedBase
    {
        /// <summary>
        /// Used by the constructor's title lookups and by TypeIdsString, and left null by the
        /// parameterless constructor.
        /// </summary>
        private readonly IProjectionsRepository _repository;
        private AccessRecord _accessRecord;
        /// <summary>
        /// Held apart from the record, so assigning DisplayAccessLevel directly changes only what
        /// is shown, not the record or State.
        /// </summary>
        private DisplayAccessLevel _displayAccessLevel;

        /// <summary>
        /// The title lookups run here: the repository is queried for the record's OrgUnitId and
        /// RecordOwnerPosition, and for its InheritanceSource only when showInheritanceSource is
        /// true.
        /// </summary>
        public AccessRecordViewModel(IProjectionsRepository repository, AccessRecord accessRecord, EditLimitationReason editLimitation, AcessRecordToDisplayState state, bool showInheritanceSource, List<AccessRecord> twins = null)
        {
            _repository = repository;
            _accessRecord = accessRecord;
            // A separate record built from the initial fields. SetPropertyValue compares the
            // edited record with it, so undoing an edit can return State to Unmodified.
            OriginalAccessRecord = new AccessRecord(
                _accessRecord.OrgUnitId, 
                _accessRecord.RecordOwnerPosition, 
                _accessRecord.InheritanceSource, 
                _accessRecord.Access);
            State = state;
            PositionDisplayName = GetOrgUnitTitle(accessRecord.OrgUnitId);
            AddedPositionDisplayName = GetPersonTitle(repository, accessRecord.RecordOwnerPosition);
            InheritanceSourceTitle = showInheritanceSource
                ? GetInheritanceSourceTitle(accessRecord)
                : string.Empty;
            EditLimitation = editLimitation;
            // Starts from the record's own level, and the AccessLevel setter keeps it in step
            // afterwards.
            DisplayAccessLevel = AccessLevelToDisplayAccessLevelConverter.Convert(accessRecord.Access.AccessLevel);
            // A null twins argument becomes an empty list, so Twins is never null after this
            // constructor.
            Twins = twins ?? new List<AccessRecord>();
        }

        /// <summary>
        /// Only the record and the two display names get values here; _repository,
        /// OriginalAccessRecord and Twins stay null and State keeps its default.
        /// </summary>
        public AccessRecordViewModel()
        {
            _accessRecord = new AccessRecord(0, 0, Guid.Empty, new Access());
            PositionDisplayName = string.Empty;
            AddedPositionDisplayName = string.Empty;
        }

        public string PositionDisplayName { get; }

        public string AddedPositionDisplayName { get; }

        public int OrgUnitId => _accessRecord.OrgUnitId;

        /// <summary>
        /// Название источника наследования
        /// </summary>
        public string InheritanceSourceTitle { get; private set; }

        /// <summary>
        /// Видимый уровень доступа
        /// </summary>
        public DisplayAccessLevel DisplayAccessLevel
        {
            get { return _displayAccessLevel; }
            set
            {
                _displayAccessLevel = value;
                NotifyOfPropertyChange(() => DisplayAccessLevel);
            }
        }

        public bool IsInheritedFrom(Guid objId)
        {
            return _accessRecord.IsInherited(objId);
        }

        /// <summary>
        /// Фактический уровень доступа
        /// </summary>
        public AccessLevel AccessLevel
        {
            get { return _accessRecord.Access.AccessLevel; }
            set
            {
                // Unlike Type and Inheritance there is no equality check, so assigning the same
                // level still re-evaluates State and raises notifications. DisplayAccessLevel is
                // set afterwards, so its notification follows those for State and AccessLevel.
                SetPropertyValue(() => SetAccessLevel(value), "AccessLevel");
                DisplayAccessLevel = AccessLevelToDisplayAccessLevelConverter.Convert(value);
            }
        }

        public EditLimitationReason EditLimitation { get; set; }

        public AccessType Type
        {
            get { return _accessRecord.Access.Type; }
            set
            {
                // Returning early on an equal value means no State or Type notification is raised
                // when nothing changed.
                if (Type == value) return;
                SetPropertyValue(() => SetType(value), "Type");
            }
        }

        public AccessInheritance Inheritance
        {
            get { return _accessRecord.Access.Inheritance; }
            set
            {
                if (Inheritance == value) return;
                SetPropertyValue(() => SetIsInheritable(value), "Inheritance");
            }
        }

        public int[] TypeIds
        {
            get { return _accessRecord.Access.TypeIds; }
            set
            {
                SetPropertyValue(() => SetTypeIds(value), "TypeIds");
                // TypeIdsString is derived from TypeIds, so its notification has to be raised by
                // hand.
                NotifyOfPropertyChange("TypeIdsString");
            }
        }

        public string TypeIdsString
        {
            get
            {
                // Null and empty both mean no restriction and show the all-types label. Otherwise
                // each id is resolved through the repository, and empty titles are dropped before
                // joining with "; ". For example, ids {3, 7} whose titles are "Drawing" and ""
                // give "Drawing".
                if (TypeIds == null || TypeIds.Length == 0)
                {
                    return Resources.AllTypes;
                }

                return string.Join("; ", TypeIds.Select(typeId => _repository.GetType(typeId).Title).Where(x => !string.IsNullOrEmpty(x)));
            }
        }

        /// <summary>
        /// True for every Inheritance value except None.
        /// </summary>
        public bool IsInheritable => Inheritance != AccessInheritance.None;

        public DateTime ValidThrough
        {
            // SetValidThrough stores the value in universal time, and this getter converts it
            // back, so bindings always see local time.
            get { return _accessRecord.Access.ValidThrough.ToLocalDateTime(); }
            set
            {
                SetPropertyValue(() => SetValidThrough(value), "ValidThrough");
                NotifyOfPropertyChange("IsExpired");
            }
        }

        /// <summary>
        /// Compares the local value with the local clock. It is re-raised only when ValidThrough is
        /// set, not as time passes.
        /// </summary>
        public bool IsExpired => ValidThrough < DateTime.Now;

        public AcessRecordToDisplayState State { get; private set; }

        public AccessRecord OriginalAccessRecord { get; }

        public AccessRecord AccessRecord => _accessRecord;

        public List<AccessRecord> Twins { get; }

        public override bool Equals(object obj)
        {
            // Identity equality: two view models over equal records are still not equal.
            return obj is AccessRecordViewModel && ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return _accessRecord.OrgUnitId.GetHashCode() ^ _accessRecord.Access.GetHashCode();
        }

        /// <summary>
        /// This and the four setters below each read Access, change one field and assign it back to
        /// the record, and that record is what SetPropertyValue compares with the snapshot.
        /// </summary>
        private void SetIsInheritable(AccessInheritance inheritance)
        {
            var access = _accessRecord.Access;
            access.Inheritance = inheritance;
            _accessRecord.Access = access;
        }

        private void SetType(AccessType type)
        {
            var access = _accessRecord.Access;
            access.Type = type;
            _accessRecord.Access = access;
        }

        private void SetTypeIds(int[] typeIds)
        {
            var access = _accessRecord.Access;
            access.TypeIds = typeIds;
            _accessRecord.Access = access;
        }

        private void SetValidThrough(DateTime newValue)
        {
            var access = _accessRecord.Access;
            // Converted to universal time before storage, matching the local conversion in the
            // ValidThrough getter.
            access.ValidThrough = newValue.ToUniversalDateTime();
            _accessRecord.Access = access;
        }

        private void SetAccessLevel(AccessLevel newValue)
        {
            var access = _accessRecord.Access;
            access.AccessLevel = newValue;
            _accessRecord.Access = access;
        }

        /// <summary>
        /// Only records in the Unmodified or Modified state are re-evaluated. Any other state is left
        /// as the constructor set it. State is raised before the edited property.
        /// </summary>
        private void SetPropertyValue(Action setValue, string propName)
        {
            // The value is applied first so that the comparison below sees the edited record.
            setValue();
            if (State == AcessRecordToDisplayState.Unmodified || State == AcessRecordToDisplayState.Modified)
            {
                State = OriginalAccessRecord == _accessRecord
                    ? AcessRecordToDisplayState.Unmodified
                    : AcessRecordToDisplayState.Modified;

                NotifyOfPropertyChange("State");
            }

            NotifyOfPropertyChange(propName);
        }

        private string GetInheritanceSourceTitle(AccessRecord record)
        {
            // Resolves the inheritance source object, then asks its Source for a title based on
            // that object's Type.
            var inheritancyObject = _repository.GetObject(record.InheritanceSource);
            return inheritancyObject.Source.GetTitle(inheritancyObject.Type);
        }

        private string GetOrgUnitTitle(int orgUnitId)
        {
            var orgUnit = _repository.GetOrganisationUnit(orgUnitId);
            // A returned unit with Id 0 gets the fixed root title instead of a title built from a
            // person.
            if (orgUnit.Id == 0)
            {
                return Resources.RootOrgUnitTitle;
            }

            var orgUnitNames = _repository.GetOrganisationUnits();
            // Otherwise the title comes from the unit together with the person currently on it.
            var person = _repository.GetPersonOnOrganisationUnit(orgUnit.Id);
            return OrganisationUtils.GetTitle(orgUnit, person);
        }

        /// <summary>
        /// Static, so it needs the repository passed in; the constructor calls it with
        /// RecordOwnerPosition, not OrgUnitId. When no person is on the unit, the no-data text
        /// takes the place of the name in AddedStringFormat.
        /// </summary>
        internal static string GetPersonTitle(IProjectionsRepository repository, int orgUnitId)
        {
            var orgUnit = repository.GetOrganisationUnit(orgUnitId);
            var person = repository.GetPersonOnOrganisationUnit(orgUnit.Id);
            var personName = VisualElements.Properties.Resources.NoDataToDisplay;
            if (person != null) personName = person.DisplayName;

            return string.Format(Resources.AddedStringFormat, personName);
        }

        public override string ToString()
        {
            // The position's display name and the AccessLevel enum name, joined by a hyphen.
            return $"{PositionDisplayName}-{AccessLevel}";
        }
    }
}
