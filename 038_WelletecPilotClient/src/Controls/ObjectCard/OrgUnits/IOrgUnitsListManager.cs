/*
 * Contract that the org-unit list view model offers its entries and autocomplete: identity,
 * read-only state, the list and remove commands, the autocomplete strategy, the input hint, adding
 * an item and refreshing command state.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    public interface IOrgUnitsListManager
    {
        Guid Id { get; }

        bool IsReadonly { get; }

        IRaiseCanExecuteChangedCommand ShowOrgUnitItemsListCommand { get; }

        IRaiseCanExecuteChangedCommand RemoveOrgUnitItemCommand { get; }

        IAutocompleteStrategy OrgUnitItemAutocompleteStrategy { get; }

        string NewOrgUnitItemInputHint { get; }

        IEnumerable<OrgUnitItem> OrgUnitItems { get; }

        /// <summary>
        /// Returns the created item. OrgUnitsListViewModel's own item factory ignores
        /// fillFromPreviousItem and leaves it to overrides.
        /// </summary>
        OrgUnitItemBase AddOrgUnitItem(int positionId, bool fillFromPreviousItem);

        void Invalidate();
    }
}
