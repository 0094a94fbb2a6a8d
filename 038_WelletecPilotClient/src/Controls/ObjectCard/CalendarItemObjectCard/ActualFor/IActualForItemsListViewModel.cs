/*
 * ActualFor list contract: check whether an autocomplete item is already present, and add a new
 * one.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor
{
    interface IActualForItemsListViewModel
    {
        bool HasItem(ActualForAutocompleteItem item);

        void AddNewItem(ActualForAutocompleteItem item);
    }
}
