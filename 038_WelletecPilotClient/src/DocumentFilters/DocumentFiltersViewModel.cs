/*
 * Holds the list of document filters offered to the user and the one currently selected. Filter
 * definitions come from the settings object as pairs of name and expression text.
 * InvalidateFilters parses each text into a localized search expression and wraps it in a
 * DocumentFilterItem. The settings object calls InvalidateFilters whenever its setting changes, so
 * the list is rebuilt in full while the selection is carried over by caption. Consumers follow
 * selection through SelectedFilterItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.ListView.Filters;
using Welletec.Pilot.Client.DocumentExplorer;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression;

namespace Welletec.Pilot.Client.DocumentFilters
{
    public class DocumentFiltersViewModel : IObjectFiltersManager, IDocumentFiltersManager
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly IDocumentFiltersListSettings _documentFiltersListSettings;
        private readonly List<IObjectFilterItem> _filterItems;
        private IObjectFilterItem _selectedFilterItem;

        public event EventHandler SelectedFilterItemChanged;

        public DocumentFiltersViewModel(
            IContextWrapper context,
            IDialogService dialogService,
            IDocumentFiltersListSettings settings = null)
        {
            _context = context;
            _dialogService = dialogService;
            _filterItems = new List<IObjectFilterItem>();
            DocumentFiltrationSearchExpressionContext = new DocumentFiltrationSearchExpressionContext(context, dialogService);
            SearchExpressionFactory = new DocumentFiltrationSearchExpressionFactory();
            // The settings built here call InvalidateFilters from their own constructor, before
            // this field is assigned. The null check in InvalidateFilters turns that call into a
            // no-op, so the explicit call below performs the first real build.
            _documentFiltersListSettings = settings ??
                                           new DocumentFiltersListSettings(
                                               this,
                                               context.GetSettingsProvider(),
                                               Dialogs.OptionsDialog.CommonSettings.SettingsFeatures.DefaultSettingsFeatures.DocumentObserverFiltersFeatureKey);
            InvalidateFilters();
        }

        public IObjectFilterItem SelectedFilterItem
        {
            get => _selectedFilterItem;
            set
            {
                // This is a reference comparison. A rebuilt list holds new item objects, so
                // reselecting by caption still raises the event.
                if (_selectedFilterItem == value)
                    return;

                _selectedFilterItem = value;
                SelectedFilterItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IEnumerable<IObjectFilterItem> FilterItems => _filterItems;

        public DocumentFiltrationSearchExpressionContext DocumentFiltrationSearchExpressionContext { get; }

        public ISearchExpressionFactory SearchExpressionFactory { get; }

        /// <summary>
        /// Example: with "Mine" selected and the setting now listing "All" and "Mine", the new
        /// "Mine" item becomes selected. If "Mine" is gone, "All", the first item, is selected
        /// instead. An empty list leaves the selection null.
        /// </summary>
        public void InvalidateFilters()
        {
            if (_documentFiltersListSettings == null)
            {
                return;
            }

            var selectedItem = SelectedFilterItem;

            _filterItems.Clear();
            foreach (var filterName in _documentFiltersListSettings.FilterNames)
            {
                var filterValue = _documentFiltersListSettings.TryGetFilterValue(filterName);
                var searchExpression = LocalizedExpressionForFilter(filterValue);
                _filterItems.Add(new DocumentFilterItem(filterName, searchExpression, _context, _dialogService));
            }

            if (selectedItem == null)
            {
                SelectedFilterItem = _filterItems.FirstOrDefault();
            }
            else
            {
                SelectedFilterItem = _filterItems.FirstOrDefault(x => x.Caption == selectedItem.Caption) ??
                                     _filterItems.FirstOrDefault();
            }
        }

        private ISearchExpression LocalizedExpressionForFilter(string searchExpressionString)
        {
            // Trailing whitespace is trimmed before parsing. A name that is absent from the
            // settings arrives here as an empty string.
            return DocumentFiltrationSearchExpressionContext.ToLocalizedExpression(searchExpressionString.TrimEnd(), SearchExpressionFactory);
        }
    }
}
