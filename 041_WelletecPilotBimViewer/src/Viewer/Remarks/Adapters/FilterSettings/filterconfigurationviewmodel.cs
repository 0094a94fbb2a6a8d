/*
 * Edits an ordered list of named remark filters that are stored as text, one "name|expression"
 * pair per line. Subclasses load the text through ParseCurrentSettings and supply SaveSettingsCore
 * to write it back. Any change to the list or to an item, such as adding, removing, moving,
 * renaming or editing an expression, calls SaveSettings, which turns the whole list back into
 * text. Selection state decides which item is in edit mode and which toolbar commands are enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Search;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Prism.Commands;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    /// <summary>
    /// Subclasses decide where the text is stored by implementing SaveSettingsCore.
    /// </summary>
    internal abstract class FilterConfigurationViewModel : PropertyChangedBase, IFilterConfigurationViewModel
    {
        protected readonly RemarksSearchExpressionContext _searchExpressionContext;
        private readonly DelegateCommand _addTaskFilterCommand;
        private readonly DelegateCommand _removeTaskFilterCommand;
        private readonly DelegateCommand _changeSortUpCommand;
        private readonly DelegateCommand _changeSortDownCommand;
        /// <summary>
        /// Stays null until the selection is first assigned; the methods reading it check for null.
        /// </summary>
        private List<FilterSettingsItem> _selectedFilters;

        public ObservableCollection<FilterSettingsItem> FilterSettingsItems { get; } = new ObservableCollection<FilterSettingsItem>();

        protected FilterConfigurationViewModel(IObjectsRepository repository, ISearchService searchService)
        {
            _searchExpressionContext = new RemarksSearchExpressionContext(repository, searchService);

            _addTaskFilterCommand = new DelegateCommand(AddTaskFilter) { Icon = Icons.Instance.AddFilterIcon, Caption = Resources.AddFilter };
            _removeTaskFilterCommand = new DelegateCommand(RemoveSelectedFilters, CanRemoveSelectedFilters) { Icon = Icons.Instance.DeleteIcon, Caption = Resources.DeleteString };
            // Up moves the item toward index 0. The literal -1 also fits the short parameter of
            // CanMoveFilter.
            _changeSortUpCommand = new DelegateCommand(() => MoveFilter(-1), () => CanMoveFilter(-1)) { Icon = Icons.Instance.UpArrowIcon, Hint = Resources.CommandIncreaseSortPriorityCaption };
            _changeSortDownCommand = new DelegateCommand(() => MoveFilter(1), () => CanMoveFilter(1)) { Icon = Icons.Instance.DownArrowIcon, Hint = Resources.CommandDecreaseSortPriorityCaption };

            ToolbarCommands = new ObservableCollection<object>
            {
                new ToolbarButtonItem("addFilter")
                    .WithCommand(AddFilterCommand),
                new ToolbarSeparator(),
                new ToolbarButtonItem("miSortUp")
                    .WithCommand(ChangeSortUpCommand),
                new ToolbarButtonItem("miSortDown")
                    .WithCommand(ChangeSortDownCommand),
                new ToolbarButtonItem("removeFilter")
                    .WithCommand(RemoveFiltersCommand),
            };
        }
        
        public ICommand AddFilterCommand => _addTaskFilterCommand;

        public ICommand ChangeSortUpCommand => _changeSortUpCommand;

        public ICommand ChangeSortDownCommand => _changeSortDownCommand;

        public ICommand RemoveFiltersCommand => _removeTaskFilterCommand;

        public ObservableCollection<object> ToolbarCommands { get; }

        public IList SelectedFilters
        {
            get => _selectedFilters;
            set
            {
                // A null value or non-item entries become an empty or filtered list, so the stored
                // selection holds only filter items.
                var newSelectedFilters = value?.OfType<FilterSettingsItem>().ToList() ?? new List<FilterSettingsItem>();
                
                // The previous selection leaves edit mode first. Only a single selected item then
                // enters edit mode; a multi-selection leaves none editing.
                if (_selectedFilters != null)
                {
                    foreach (var item in _selectedFilters)
                        item.IsInEditMode = false;
                }

                _selectedFilters = newSelectedFilters;

                if (SelectedFilter != null)
                    SelectedFilter.IsInEditMode = true;
                
                NotifyOfPropertyChange(nameof(SelectedFilters));
                InvalidateCommands();
            }
        }

        /// <summary>
        /// Non-null only when exactly one item is selected, so the move commands are disabled for a
        /// multi-selection.
        /// </summary>
        public FilterSettingsItem SelectedFilter =>
            _selectedFilters?.Count == 1 ? _selectedFilters[0] : null;

        protected void ParseCurrentSettings(string settingsValue)
        {
            // A null settings value yields no lines. Blank lines are dropped by the split, and
            // parsed items are appended without clearing existing ones.
            var lines = settingsValue?.Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            foreach (var line in lines)
            {
                var values = line.Split('|');
                // Only lines with exactly one separator are kept. For example, "Open|status" is
                // kept, while "A|b|c" or a line with no separator is skipped.
                if (values.Length == 2)
                    FilterSettingsItems.Add(new FilterSettingsItem(this, _searchExpressionContext, values[0].Trim(), values[1].Trim()));
            }
        }

        private void AddTaskFilter()
        {
            // The new item has an empty name, so SaveSettings skips it until the user names it.
            var item = new FilterSettingsItem(this, _searchExpressionContext, string.Empty, string.Empty);
            FilterSettingsItems.Add(item);

            SelectedFilters = new List<FilterSettingsItem> { item };
            // SelectedFilter is computed and the setter only announces SelectedFilters, so the
            // derived property is announced here.
            NotifyOfPropertyChange(nameof(SelectedFilter));
        }

        private bool CanRemoveSelectedFilters()
        {
            return _selectedFilters != null && _selectedFilters.Any();
        }

        private void RemoveSelectedFilters()
        {
            // Removal runs over the selection list, a different collection from
            // FilterSettingsItems, so the loop is not disturbed by the removals.
            foreach (var item in _selectedFilters)
                FilterSettingsItems.Remove(item);

            SaveSettings();
        }

        private void MoveFilter(int shift)
        {
            // Relies on CanMoveFilter having confirmed a single selection and an in-range target.
            var oldIndex = FilterSettingsItems.IndexOf(SelectedFilter);
            var moveToIndex = oldIndex + shift;

            FilterSettingsItems.Move(oldIndex, moveToIndex);
            
            // The item's new position changes which directions are possible, so both move commands
            // are re-queried.
            _changeSortDownCommand.RaiseCanExecuteChanged();
            _changeSortUpCommand.RaiseCanExecuteChanged();
            
            SaveSettings();
        }

        private bool CanMoveFilter(short shift)
        {
            if (SelectedFilter == null)
                return false;

            var currentIndex = FilterSettingsItems.IndexOf(SelectedFilter);
            var toShiftIndex = currentIndex + shift;
            // For example, with 3 items and the selection at index 2, moving down targets 3, which
            // fails the range check, so Down is disabled.
            return toShiftIndex >= 0 && toShiftIndex < FilterSettingsItems.Count;
        }

        private void InvalidateCommands()
        {
            _removeTaskFilterCommand.RaiseCanExecuteChanged();
            _changeSortUpCommand.RaiseCanExecuteChanged();
            _changeSortDownCommand.RaiseCanExecuteChanged();
        }

        protected abstract void SaveSettingsCore(string settingValue);

        /// <summary>
        /// Serializes the current order of items. Items with an empty name, or with a missing or
        /// invalid expression, are left out rather than stored half-finished.
        /// </summary>
        public void SaveSettings()
        {
            var settingsString = new StringBuilder();
            foreach (var item in FilterSettingsItems)
            {

                if (string.IsNullOrEmpty(item.Name))
                    continue;

                if (item.SearchExpression?.IsValid != true)
                    continue;

                // The expression is written in its invariant form so the text does not depend on
                // the UI language; the constructor of the item turns it back into a localized
                // expression.
                var settingsLine = $"{item.Name.Trim()}|{_searchExpressionContext.ToInvariantExpressionString(item.SearchExpression).Trim()}";
                settingsString.AppendLine(settingsLine);
            }

            // The final Trim removes the trailing newline added by AppendLine.
            SaveSettingsCore(settingsString.ToString().Trim());
        }
    }
}
