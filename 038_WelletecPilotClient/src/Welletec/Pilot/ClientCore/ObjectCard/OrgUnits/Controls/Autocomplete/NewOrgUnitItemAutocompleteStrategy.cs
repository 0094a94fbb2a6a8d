using System;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete
{
    /// <summary>
    /// Autocomplete of the input entry of an org-unit list: the provider's suggestions that match
    /// the typed text and are not chosen yet (the current person's own positions only when the list
    /// allows them), best matches first; an accepted suggestion becomes a row of the list.
    /// </summary>
    public class NewOrgUnitItemAutocompleteStrategy : IAutocompleteStrategy
    {
        private readonly IProjectionsRepository _repository;
        private readonly IOrgUnitsListManager _orgUnitsListManager;
        private readonly IOrgUnitAutocompleteProvider _autocompleteProvider;
        private readonly bool _allowShowingCurrentPerson;
        private readonly OrgUnitAttributeConfiguration _attributeConfiguration;

        public NewOrgUnitItemAutocompleteStrategy(IProjectionsRepository repository, IOrgUnitsListManager orgUnitsListManager,
            IOrgUnitAutocompleteProvider autocompleteProvider, bool allowShowingCurrentPerson, OrgUnitAttributeConfiguration attributeConfiguration)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _orgUnitsListManager = orgUnitsListManager ?? throw new ArgumentNullException(nameof(orgUnitsListManager));
            _autocompleteProvider = autocompleteProvider ?? throw new ArgumentNullException(nameof(autocompleteProvider));
            _allowShowingCurrentPerson = allowShowingCurrentPerson;
            _attributeConfiguration = attributeConfiguration;
        }

        public AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host)
        {
            var filter = host.Text ?? string.Empty;
            var chosen = _orgUnitsListManager.OrgUnitItems.Select(x => x.PositionId).ToList();
            var currentPositions = _allowShowingCurrentPerson ? null : _repository.CurrentPerson()?.Positions;

            var items = _autocompleteProvider.GetItems(_attributeConfiguration)
                .Where(x => !chosen.Contains(x.OrgUnit.Id))
                .Where(x => currentPositions == null || !currentPositions.Contains(x.OrgUnit.Id))
                .Where(x => x.ContainsText(filter))
                // Suggestions whose shown name holds the text come first, earlier matches first;
                // those found by the person's other names follow.
                .OrderBy(x => Rank(x, filter))
                .Cast<IPresetItem>()
                .ToList();
            return new AutocompleteItems(items, filter, 0);
        }

        public void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host)
        {
            if (!(selectedItem is OrgUnitItemAutocompleteItem item))
                return;

            host.Text = null;
            _orgUnitsListManager.AddOrgUnitItem(item.OrgUnit.Id, true);
        }

        private static int Rank(OrgUnitItemAutocompleteItem item, string filter)
        {
            var index = item.DisplayValue?.IndexOf(filter, StringComparison.OrdinalIgnoreCase) ?? -1;
            return index == -1 ? int.MaxValue : index;
        }
    }
}
