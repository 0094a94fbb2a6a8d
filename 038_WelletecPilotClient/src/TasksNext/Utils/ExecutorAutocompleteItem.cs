/*
 * An autocomplete entry for an org unit, keyed in the preset base by the unit's Id as text and
 * shown with the given display name. Equals and GetHashCode depend only on the unit's Id, so items
 * that differ only in display name are equal.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using System;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    public class ExecutorAutocompleteItem : PresetItem
    {
        public INOrganisationUnit OrgUnit { get; }

        public ExecutorAutocompleteItem(string displayName, INOrganisationUnit orgUnit)
            : base(orgUnit.Id.ToString(), displayName, null, null, true, false)
        {
            OrgUnit = orgUnit ?? throw new ArgumentNullException(nameof(orgUnit));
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

            // Only an exact type match is compared further, so subclass instances are never equal
            // to this one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ExecutorAutocompleteItem)obj);
        }

        public override int GetHashCode()
        {
            // The Id serves as the hash, which keeps it consistent with Equals.
            return OrgUnit.Id;
        }

        public override string ToString()
        {
            // For example, display value "Ann", Id 42 and title "Engineer" give "Ann 42 Engineer".
            return DisplayValue + " " + OrgUnit.Id + " " + OrgUnit.Title;
        }
    }
}
