using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.Client.TasksNext.TaskFilters.CommonSettings;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// The filters of a task list, in fixed order: the common filters of the task filters setting,
    /// then the user's personal ones, then the custom search shown last. When the setting holds no
    /// filter, one filter with the fallback caption and an empty expression stands in, so the list
    /// always has something selected. The selection is saved under the list's settings name as the
    /// kind's mark and the caption.
    /// </summary>
    public class NextTaskFiltersViewModel : PropertyChangedBase, ITaskFilterController, ISupportSettingsSerialization
    {
        public const string PersonalFilterMark = "personal:";
        private const string CommonFilterMark = "common:";

        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly string _settingsName;
        private readonly string _fallbackFilterCaption;
        private readonly NextTaskSearchExpressionContext _searchExpressionContext;
        private readonly TaskFiltersListSettings _filtersListSettings;
        private INextTaskFilterItem _customFilter;
        private INextTaskFilterItem _selectedFilter;
        private string _restoredFilterName;

        public event EventHandler SelectedFilterChanged;

        public NextTaskFiltersViewModel(IContextWrapper context, IDialogService dialogService, string settingsName, string fallbackFilterCaption)
        {
            _context = context;
            _dialogService = dialogService;
            _settingsName = settingsName;
            _fallbackFilterCaption = fallbackFilterCaption;
            _searchExpressionContext = new NextTaskSearchExpressionContext(context, dialogService);
            Filters = new ObservableCollection<INextTaskFilterItem>();
            // The settings call InvalidateFilters back at once, while this field is still null;
            // the list is built right after.
            _filtersListSettings = new TaskFiltersListSettings(this, context.GetSettingsProvider(), Welletec.Pilot.Common.SystemSettingsKeys.TasksFiltersFeatureKey);
            InvalidateFilters();
        }

        public ObservableCollection<INextTaskFilterItem> Filters { get; }

        public INextTaskFilterItem SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                // Only a choice made from outside is saved; the selections this class makes while
                // building the list would otherwise overwrite the stored one before it is restored.
                if (SetSelectedFilter(value))
                    SettingsSerializer.Current.Save(this);
            }
        }

        /// <summary>
        /// The selection as stored: the kind's mark followed by the caption. A restored value is
        /// matched once the filters are built; a custom search is not kept.
        /// </summary>
        [SerializableSetting]
        public string SerializedFilterName
        {
            get
            {
                if (SelectedFilter == null || SelectedFilter.Kind == FilterItemKind.Custom)
                    return null;
                return (SelectedFilter.Kind == FilterItemKind.Personal ? PersonalFilterMark : CommonFilterMark) + SelectedFilter.Caption;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                _restoredFilterName = value;
                var restored = FindByName(value);
                if (restored != null)
                    SetSelectedFilter(restored);
            }
        }

        /// <summary>
        /// Rebuilds the common and personal filters from the setting and keeps the custom search.
        /// The selection stays on the filter of the same kind and caption, else goes to the
        /// restored one, else to the first.
        /// </summary>
        public void InvalidateFilters()
        {
            if (_filtersListSettings == null)
                return;

            var selected = SelectedFilter;
            Filters.Clear();
            foreach (var name in _filtersListSettings.CommonFiltersNames)
                Filters.Add(CreateFilter(FilterItemKind.Common, name, _filtersListSettings.TryGetCommonFilterValue(name)));
            foreach (var name in _filtersListSettings.PersonalFiltersNames)
                Filters.Add(CreateFilter(FilterItemKind.Personal, name, _filtersListSettings.TryGetPersonalFilterValue(name)));

            if (!Filters.Any())
                Filters.Add(CreateFilter(FilterItemKind.Common, _fallbackFilterCaption, string.Empty));

            if (_customFilter != null)
                Filters.Add(_customFilter);

            SetSelectedFilter(Filters.FirstOrDefault(x => x.Equals(selected))
                             ?? (_restoredFilterName != null ? FindByName(_restoredFilterName) : null)
                             ?? Filters.FirstOrDefault());
        }

        /// <summary>
        /// Shows a search as the custom filter, replacing the previous one, and selects it.
        /// </summary>
        public void ShowCustomSearchFilterItem(ISearchExpression searchExpression, NavigationType navigationType = NavigationType.NavigateDirectly)
        {
            if (_customFilter != null)
                Filters.Remove(_customFilter);

            _customFilter = new NextTaskFilterItem(FilterItemKind.Custom, Properties.Resources.SearchResultsNode, searchExpression, _context, _dialogService);
            Filters.Add(_customFilter);
            SetSelectedFilter(_customFilter);
        }

        public TaskFiltersListSettings TaskFiltersListSettings => _filtersListSettings;

        /// <summary>
        /// Adds the user's personal filter (a filter of the same name is replaced) to the setting;
        /// with select it is shown and selected at once, before the setting comes back.
        /// </summary>
        public void CreatePersonalFilter(string name, string filter, bool select)
        {
            var filters = GetPersonalFilters();
            filters[name] = filter;
            SavePersonalFilters(filters);
            if (!select)
                return;

            var item = CreateFilter(FilterItemKind.Personal, name, filter);
            Filters.Add(item);
            SelectedFilter = item;
        }

        /// <summary>
        /// Renames the user's personal filter and gives it the new expression.
        /// </summary>
        public void UpdateFilter(string oldName, string newName, string filter)
        {
            var filters = GetPersonalFilters();
            filters.Remove(oldName);
            filters[newName] = filter;
            SavePersonalFilters(filters);
        }

        private Dictionary<string, string> GetPersonalFilters()
        {
            return _filtersListSettings.PersonalFiltersNames.ToDictionary(x => x, x => _filtersListSettings.TryGetPersonalFilterValue(x));
        }

        private void SavePersonalFilters(Dictionary<string, string> filters)
        {
            var toCsvConverter = new DictionaryToCsvConverter().WithColumnDelimiter('|').WithEmptyValues().WithEscapingValues();
            _context.GetSettingsProvider().ChangePersonalSettingValue(Welletec.Pilot.Common.SystemSettingsKeys.TasksFiltersFeatureKey, toCsvConverter.ParseDictionarySync(filters));
        }

        private bool SetSelectedFilter(INextTaskFilterItem value)
        {
            if (ReferenceEquals(_selectedFilter, value))
                return false;

            _selectedFilter = value;
            NotifyOfPropertyChange(nameof(SelectedFilter));
            SelectedFilterChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private INextTaskFilterItem FindByName(string serializedName)
        {
            var kind = serializedName.StartsWith(PersonalFilterMark) ? FilterItemKind.Personal : FilterItemKind.Common;
            var mark = kind == FilterItemKind.Personal ? PersonalFilterMark : CommonFilterMark;
            if (!serializedName.StartsWith(mark))
                return null;

            var caption = serializedName.Substring(mark.Length);
            return Filters.FirstOrDefault(x => x.Kind == kind && x.Caption == caption);
        }

        private INextTaskFilterItem CreateFilter(FilterItemKind kind, string caption, string invariantExpression)
        {
            var expression = _searchExpressionContext.ToLocalizedExpression(invariantExpression.TrimEnd(), _searchExpressionContext.SearchExpressionFactory);
            return new NextTaskFilterItem(kind, caption, expression, _context, _dialogService);
        }

        #region ISupportSettingsSerialization

        string ISupportSettingsSerialization.UniqueName => _settingsName;

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        bool ISupportSettingsSerialization.Convert(ref object value, int version)
        {
            return false;
        }

        #endregion
    }
}
