/*
 * Loads the setting text into editable FilterItem rows and writes them back.
 * SetSettingValueProvider splits the '|'-separated text into name/expression pairs and converts
 * each expression to its localized form. SaveSettings parses each row's localized text with the
 * same search context and stores its invariant string. The provider given on load is the one
 * SaveSettings writes to, so SetSettingValueProvider must come first; without a provider, saving
 * writes nothing. The commands change only the in-memory rows and the selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// Edits a filters setting (tasks, remarks or document observer): '|'-separated rows of a
    /// filter's name and its search expression, as TaskFiltersListSettings and the remark filter
    /// loaders read them. Expressions are stored in the invariant form and edited in the user's
    /// language, converted by the search context of the filters' kind. The value is written back
    /// on SaveSettings.
    /// </summary>
    internal class CommonTaskFiltersEditorViewModel : PropertyChangedBase
    {
        private const char COLUMN_SEPARATOR = '|';

        private readonly SearchExpressionContextBase _searchContext;
        private readonly ICsvToDictionaryConverter _fromCsvConverter;
        private readonly IDictionaryToCsvConverter _toCsvConverter;
        private readonly DelegateCommand _addFilterCommand;
        private readonly DelegateCommand _deleteFilterCommand;
        private ISettingValueProvider _settingValueProvider;
        private FilterItem _selectedFilter;

        public CommonTaskFiltersEditorViewModel(IContextWrapper context, IDialogService dialogService, SearchExpressionContextBase searchContext)
        {
            _searchContext = searchContext;
            _fromCsvConverter = new CsvToDictionaryConverter().WithColumnDelimiter(COLUMN_SEPARATOR);
            // The writer uses the same '|' column delimiter as the reader above.
            _toCsvConverter = new DictionaryToCsvConverter().WithColumnDelimiter(COLUMN_SEPARATOR).WithEmptyValues().WithEscapingValues();
            _addFilterCommand = new DelegateCommand(AddFilter)
            {
                Caption = Resources.CommandTaskFilter,
                Icon = Icons.Instance.PlusIcon
            };
            // Delete is enabled only while a row is selected; the SelectedFilter setter raises
            // CanExecuteChanged so the command follows the selection.
            _deleteFilterCommand = new DelegateCommand(DeleteFilter, () => _selectedFilter != null)
            {
                Icon = Icons.Instance.DeleteIcon,
                InputGestureText = "Del"
            };
        }

        public ObservableCollection<FilterItem> Filters { get; } = new ObservableCollection<FilterItem>();

        public ICommand AddFilterCommand => _addFilterCommand;

        public ICommand DeleteFilterCommand => _deleteFilterCommand;

        public FilterItem SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                _selectedFilter = value;
                NotifyOfPropertyChange(nameof(SelectedFilter));
                _deleteFilterCommand.RaiseCanExecuteChanged();
            }
        }

        public void SetSettingValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
            var filters = _fromCsvConverter.ParseCsvSync(settingValueProvider?.GetValue());

            // Rows are rebuilt from scratch each time a provider is set, so unsaved edits are
            // dropped.
            Filters.Clear();
            foreach (var filter in filters)
            {
                var expression = _searchContext.ToLocalizedExpression(filter.Value, _searchContext.SearchExpressionFactory);
                Filters.Add(new FilterItem { Name = filter.Key, Expression = expression.ToString() });
            }
            // Selects the first row, or null for an empty setting, which disables delete.
            SelectedFilter = Filters.FirstOrDefault();
        }

        /// <summary>
        /// Rows without a name are dropped; a repeated name keeps its last expression.
        /// </summary>
        public void SaveSettings()
        {
            var filters = new Dictionary<string, string>();
            // Example: the rows ("Mine", "a"), (" ", "b"), ("Mine", "c") save as the single pair
            // Mine = the invariant form of c.
            foreach (var filter in Filters.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
            {
                // A null expression is parsed as empty text.
                var expression = _searchContext.SearchExpressionFactory.Parse(filter.Expression ?? string.Empty, _searchContext);
                filters[filter.Name] = _searchContext.ToInvariantExpressionString(expression);
            }
            _settingValueProvider?.SetValue(_toCsvConverter.ParseDictionarySync(filters));
        }

        private void AddFilter()
        {
            // The caption is resolved against the set of names already in the list before the row
            // is added.
            var filter = new FilterItem
            {
                Name = Resources.CommandTaskFilter.ResolveName(new HashSet<string>(Filters.Select(x => x.Name))),
                Expression = string.Empty
            };
            Filters.Add(filter);
            // The new row is selected so the editor shows it at once and delete becomes enabled.
            SelectedFilter = filter;
        }

        private void DeleteFilter()
        {
            Filters.Remove(_selectedFilter);
            // Selection moves to the first remaining row, or to null when the list is now empty.
            SelectedFilter = Filters.FirstOrDefault();
        }

        /// <summary>
        /// One filter as the editor shows it: its name and its expression in the user's language.
        /// </summary>
        public class FilterItem : PropertyChangedBase
        {
            private string _name;
            private string _expression;

            public string Name
            {
                get => _name;
                set
                {
                    _name = value;
                    // Raised on every set, even when the value is unchanged.
                    NotifyOfPropertyChange(nameof(Name));
                }
            }

            public string Expression
            {
                get => _expression;
                set
                {
                    _expression = value;
                    NotifyOfPropertyChange(nameof(Expression));
                }
            }
        }
    }
}
