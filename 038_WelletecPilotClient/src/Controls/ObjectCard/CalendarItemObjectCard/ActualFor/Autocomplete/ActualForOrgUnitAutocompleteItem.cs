/*
 * Search-box entry for an org unit; it takes its Id from the given unit, and CreateActualForItem
 * turns it into a position item.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete
{
    public class ActualForOrgUnitAutocompleteItem : ActualForAutocompleteItem
    {
        public ActualForOrgUnitAutocompleteItem(string displayName, INOrganisationUnit orgUnit) : base(displayName,
            orgUnit.Id)
        {
        }
    }
}
