/*
 * Supplies search-box suggestions for the actual-for list and handles the one the user picks.
 * Suggestions come from the provider's cached list, kept only when the display value contains the
 * filter ignoring case, and ordered by where the match starts. Accepting an entry clears the
 * search text and passes the entry to the list view model's AddNewItem.
 */
using System;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete
{
    class NewActualForItemAutocompleteStrategy : IAutocompleteStrategy
    {
        private readonly IActualForItemsListViewModel _actualForListViewModel;
        private readonly ActualForItemsAutocompleteProvider _orgUnitItemsAutocompleteProvider;
        private readonly OrgUnitAttributeConfiguration _attributeConfiguration;

        /// <summary>
        /// Chains to the two-argument constructor first, then requires the list view model; the
        /// two-argument form leaves it null, so nothing is filtered out and accepted entries go
        /// nowhere.
        /// </summary>
        public NewActualForItemAutocompleteStrategy(
            IActualForItemsListViewModel actualForListViewModel,
            ActualForItemsAutocompleteProvider autocompleteProvider,
            OrgUnitAttributeConfiguration attributeConfiguration) : this(autocompleteProvider, attributeConfiguration)
        {
            _actualForListViewModel = actualForListViewModel ?? throw new ArgumentNullException(nameof(actualForListViewModel));
        }

        public NewActualForItemAutocompleteStrategy(
            ActualForItemsAutocompleteProvider autocompleteProvider,
            OrgUnitAttributeConfiguration attributeConfiguration)
        {
            _orgUnitItemsAutocompleteProvider = autocompleteProvider ?? throw new ArgumentNullException(nameof(autocompleteProvider));
            _attributeConfiguration = attributeConfiguration ?? throw new ArgumentNullException(nameof(attributeConfiguration));
        }

        public AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host)
        {
            return GetAutocompleteItems(host.Text);
        }

        /// <summary>
        /// With filter "an", "Anna" matches at index 0 and "Manager" at 1, so "Anna" comes first;
        /// equal positions keep provider order, and an empty filter matches every named entry at 0.
        /// </summary>
        public AutocompleteItems GetAutocompleteItems(string filter)
        {
            return new AutocompleteItems(_orgUnitItemsAutocompleteProvider.GetItems(_attributeConfiguration)
                .Where(x => _actualForListViewModel?.HasItem(x) != true)
                .Select(x => new Tuple<IPresetItem, int>(x,
                    !string.IsNullOrEmpty(x.DisplayValue)
                        ? x.DisplayValue.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase)
                        : -1))
                .Where(x => x.Item2 != -1)
                .OrderBy(x => x.Item2)
                .ToList()
                .Select(x => x.Item1)
                .ToList(), filter, 0);
        }

        public void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host)
        {
            // Anything that is not an actual-for entry is ignored, and the search text is left as
            // typed.
            if (!(selectedItem is ActualForAutocompleteItem item))
            {
                return;
            }

            host.Text = null;
            _actualForListViewModel?.AddNewItem(item);
        }
    }
}
