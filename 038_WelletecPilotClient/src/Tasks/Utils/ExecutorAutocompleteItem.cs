/*
 * An autocomplete entry for an org unit, passed to the preset base with the unit's Id as text for
 * its key and the given display name. Equality and hashing use only the unit's Id, so two items
 * for the same unit with different display names count as equal.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using System;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    public class ExecutorAutocompleteItem : PresetItem
    {
        public INOrganisationUnit OrgUnit { get; }

        public ExecutorAutocompleteItem(string displayName, INOrganisationUnit orgUnit)
            : base(orgUnit.Id.ToString(), displayName, null, null, true, false)
        {
            if (orgUnit == null)
            {
                throw new ArgumentNullException(nameof(orgUnit));
            }

            OrgUnit = orgUnit;
        }

        protected bool Equals(ExecutorAutocompleteItem other)
        {
            return OrgUnit.Id == other.OrgUnit.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a subclass never equals this one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExecutorAutocompleteItem)obj);
        }

        public override int GetHashCode()
        {
            // Returns the Id itself, which agrees with Equals because equal items share an Id.
            return OrgUnit.Id;
        }

        public override string ToString()
        {
            // For a unit with Id 42 and title "Engineer", this gives "42 Engineer".
            return OrgUnit.Id + " " + OrgUnit.Title;
        }
    }
}
