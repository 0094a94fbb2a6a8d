/*
 * Wraps an organisation unit, and optionally a person, as a search-box preset item keyed by the
 * unit's id. Equality and hashing use only that id, so two items for the same unit are treated as
 * duplicates in hashed collections.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete
{
    public class OrgUnitItemAutocompleteItem:PresetItem
    {
        public INOrganisationUnit OrgUnit { get; }
        private readonly INPerson _person;
        public OrgUnitItemAutocompleteItem(string displayName, INOrganisationUnit orgUnit, INPerson person = null)
            : base(orgUnit.Id.ToString(), displayName, null, null, true, false)
        {
            _person = person;
            OrgUnit = orgUnit ?? throw new ArgumentNullException(nameof(orgUnit));
        }

        /// <summary>
        /// Finds the text anywhere in the display value, ignoring case; the person is checked only
        /// when that fails and a person was supplied.
        /// </summary>
        public bool ContainsText(string text)
        {
            if (DisplayValue != null && DisplayValue.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1)
                return true;
            return _person != null && _person.ContainsText(text);
        }

        protected bool Equals(OrgUnitItemAutocompleteItem other)
        {
            return OrgUnit.Id == other.OrgUnit.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requiring the same runtime type keeps a derived item from equalling a base item with
            // the same unit id.
            if (obj.GetType() != GetType())
                return false;
            return Equals((OrgUnitItemAutocompleteItem) obj);
        }

        public override int GetHashCode()
        {
            return OrgUnit.Id;
        }
        public override string ToString()
        {
            return DisplayValue + " " + OrgUnit.Id + " " + OrgUnit.Title;
        }
    }
}
