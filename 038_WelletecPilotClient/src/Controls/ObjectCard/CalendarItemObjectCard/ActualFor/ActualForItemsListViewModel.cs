/*
 * Keeps the people and org units a schedule is actual for, backed by the inherited org unit items
 * collection. Search-box selections arrive through AddNewItem, which converts them to
 * ActualForItem, drops duplicates, records whether the list now differs from the loaded items, and
 * invalidates. LoadOrgUnits and LoadPersons fill the list from stored ids. OrgUnitsIds and
 * PersonIds read it back, split by IsPersonItem.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor
{
    public class ActualForItemsListViewModel : OrgUnitsListViewModel, IActualForItemsListViewModel
    {
        public ActualForItemsListViewModel(
            IOrgUnitItemsCollection orgUnitItemsCollection,
            IChildDialogOpenOwner childDialogOpenOwner,
            IObjectCardViewModelContext objectCardViewModelContext,
            bool allowShowingCurrentPerson,
            OrgUnitAttributeConfiguration attributeConfiguration) :
            base(orgUnitItemsCollection, childDialogOpenOwner, objectCardViewModelContext, allowShowingCurrentPerson, attributeConfiguration)
        {
            // The strategy receives this view model, so an accepted suggestion comes back here
            // through AddNewItem and HasItem.
            var autocompleteProvider = new ActualForItemsAutocompleteProvider(_repository);
            OrgUnitItemAutocompleteStrategy = new NewActualForItemAutocompleteStrategy(this, autocompleteProvider, attributeConfiguration);
        }

        /// <summary>
        /// Returns null rather than an empty array when there are none; with a position item 5 and
        /// a person item 7, this gives {5} and PersonIds gives {7}.
        /// </summary>
        public int[] OrgUnitsIds =>
            _orgUnitItemsCollection.OrgUnitItems
                .OfType<ActualForItem>()
                .Where(x => !x.IsPersonItem)
                .Select(x => x.PositionId)
                .ToArray() is var ids && ids.Length > 0 ? ids : null;

        public int[] PersonIds =>
            _orgUnitItemsCollection.OrgUnitItems
                .OfType<ActualForItem>()
                .Where(x => x.IsPersonItem)
                .Select(x => x.PersonId)
                .ToArray() is var ids && ids.Length > 0 ? ids : null;

        public override int ItemWidthPoints => 5;

        /// <summary>
        /// Returns false for every entry, so suggestions are never hidden; duplicates are rejected
        /// in AddNewItem instead.
        /// </summary>
        public bool HasItem(ActualForAutocompleteItem item)
        {
            return false;
        }

        public void AddNewItem(ActualForAutocompleteItem autocompleteItem)
        {
            var newActualForItem = CreateActualForItem(autocompleteItem);
            // A person matches on PersonId. An org unit matches only non-person items with the
            // same PositionId, so an org unit and a person sharing an id number both stay.
            var item = _orgUnitItemsCollection.OrgUnitItems
                .OfType<ActualForItem>()
                .FirstOrDefault(x =>
                    newActualForItem.IsPersonItem
                        ? x.PersonId == newActualForItem.PersonId
                        : !x.IsPersonItem && x.PositionId == newActualForItem.PositionId);
            
            if (item != null)
                return;
            
            _orgUnitItemsCollection.AddOrgUnitItem(newActualForItem);
            // Compares the collection with the loaded items regardless of order, so adding back a
            // removed original item can clear the changed flag.
            _isExecutorsChanged = !_orgUnitItemsCollection.OrgUnitItems.SequenceEqualIgnoreOrder(_loadedExecutorItems);
            Invalidate();
        }

        /// <summary>
        /// Adds one person item per id with position 0, without a duplicate check, then invalidates
        /// once for the whole batch.
        /// </summary>
        public void LoadPersons(IEnumerable<int> personsIds)
        {
            foreach (int personId in personsIds)
            {
                _orgUnitItemsCollection.AddOrgUnitItem(new ActualForItem(_repository, _dialogService.UiThreadDispatcher, this, 0, personId));
            }

            Invalidate();
        }

        /// <summary>
        /// Adds one org unit item per id with the person left at -1, then invalidates once.
        /// </summary>
        public override void LoadOrgUnits(IEnumerable<int> orgUnitsIds, bool clearExisting = false)
        {
            foreach (var orgUnitId in orgUnitsIds)
            {
                _orgUnitItemsCollection.AddOrgUnitItem(new ActualForItem(_repository, _dialogService.UiThreadDispatcher, this, orgUnitId));
            }

            Invalidate();
        }

        private ActualForItem CreateActualForItem(ActualForAutocompleteItem item)
        {
            // Maps each autocomplete subtype to the matching item form; any other subtype throws
            // ArgumentException.
            switch (item)
            {
                case ActualForOrgUnitAutocompleteItem orgUnitAutocompleteItem:
                    return new ActualForItem(_repository, _dialogService.UiThreadDispatcher, this, orgUnitAutocompleteItem.Id);
                case ActualForPersonAutocompleteItem personAutocompleteItem:
                    return new ActualForItem(_repository, _dialogService.UiThreadDispatcher, this, 0, personAutocompleteItem.Id);
                default: throw new System.ArgumentException("Invalid ActualForAutocompleteItem type.");
            }
        }
    }
}
