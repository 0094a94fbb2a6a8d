/*
 * Search-box entry for a person; it takes its Id from the given person, so accepting it creates a
 * person item.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete
{
    public class ActualForPersonAutocompleteItem : ActualForAutocompleteItem
    {
        public ActualForPersonAutocompleteItem(string displayName, INPerson person) : base(displayName, person.Id)
        {
        }
    }
}
