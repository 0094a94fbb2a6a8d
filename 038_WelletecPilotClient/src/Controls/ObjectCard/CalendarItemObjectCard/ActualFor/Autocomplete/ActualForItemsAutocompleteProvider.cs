/*
 * Builds and caches the suggestion list for the actual-for search box. It walks the org unit tree
 * depth-first from id 0 and adds positions and non-root departments with a leading-space prefix.
 * At the root it then appends non-deleted people, sorted naturally by display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete
{
    public class ActualForItemsAutocompleteProvider
    {
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Filled on the first GetItems call and then returned unchanged, so later repository
        /// changes or another configuration do not alter it.
        /// </summary>
        private List<ActualForAutocompleteItem> _autocompleteItems;
        
        public ActualForItemsAutocompleteProvider(IProjectionsRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public List<ActualForAutocompleteItem> GetItems(OrgUnitAttributeConfiguration attrConfiguration)
        {
            if (_autocompleteItems != null)
            {
                return _autocompleteItems;
            }
            
            _autocompleteItems = GetChildren(0, attrConfiguration);
            return _autocompleteItems;
        }

        protected List<ActualForAutocompleteItem> GetChildren(int itemId, OrgUnitAttributeConfiguration attrConfiguration, string titlePrefix = "")
        {
            var autocompleteItems = new List<ActualForAutocompleteItem>();
            var currentItem = _repository.GetOrganisationUnit(itemId);

            // A deleted or canceled unit contributes nothing, and its whole subtree is skipped.
            if (currentItem.IsDeleted || currentItem.IsCanceled)
            {
                return autocompleteItems;
            }

            if (currentItem.Kind == OrgUnitKind.Position)
            {
                autocompleteItems.Add(new ActualForOrgUnitAutocompleteItem(
                    titlePrefix + OrgUnitItemsAutocompleteProvider.GetOrgUnitTitleWithParent(_repository, currentItem),
                    currentItem));
            }
            
            // Id 0 is the root and is never offered itself, only its descendants.
            if (currentItem.Kind == OrgUnitKind.Department && itemId != 0)
            {
                autocompleteItems.Add(new ActualForOrgUnitAutocompleteItem(
                    titlePrefix + OrgUnitItemsAutocompleteProvider.GetOrgUnitTitleWithParent(_repository, currentItem),
                    currentItem));
            }

            foreach (int childItemId in currentItem.Children)
            {
                // The `+=` grows the local prefix for each sibling in turn: under a prefix "", the
                // first child gets " ", the second "  ", the third "   ", and each child's own
                // children start one space longer.
                autocompleteItems.AddRange(GetChildren(childItemId, attrConfiguration, titlePrefix += " "));
            }
            
            // People are appended only at the root call, after every org unit entry.
            if (itemId == 0)
            {
                autocompleteItems.AddRange(GetUsersItems().OrderBy(x => x.DisplayValue, NaturalComparer.Instance));
            }

            return autocompleteItems.ToList();
        }

        /// <summary>
        /// Creates one person entry for each non-deleted person, named by ActualName.
        /// </summary>
        private List<ActualForAutocompleteItem> GetUsersItems()
        {
            return new List<ActualForAutocompleteItem>(_repository.GetPeople().Values
                .Where(x => !x.IsDeleted)
                .Select(x => new ActualForPersonAutocompleteItem(x.ActualName(), x)));
        }
    }
}
