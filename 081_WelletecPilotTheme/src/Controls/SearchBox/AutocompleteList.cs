/*
 * Holds the suggestion state that AutocompleteBox fills and navigates: items, search string,
 * selected item and selected index, each change raising PropertyChanged so a bound view can
 * refresh. Items and SearchString change only through UpdateItems, which replaces Items first and
 * then SearchString.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox
{
    public class AutocompleteList : INotifyPropertyChanged
    {
        private IEnumerable<IPresetItem> _items;
        private IPresetItem _selectedItem;
        private long _selectedIndex;
        private string _searchString;

        public AutocompleteList()
        {
            _items = new ObservableCollection<IPresetItem>();
        }

        public void UpdateItems(IEnumerable<IPresetItem> newItems, string searchString)
        {
            Items = newItems;
            SearchString = searchString;
        }

        public IEnumerable<IPresetItem> Items
        {
            get => _items;
            private set
            {
                _items = value;
                NotifyOfPropertyChange(nameof(Items));
                // Raised for HasItems too, because HasItems is computed from Items and has no
                // setter of its own.
                NotifyOfPropertyChange(nameof(HasItems));
            }
        }

        public bool HasItems => Items.Any();

        public IPresetItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// AutocompleteBox uses -1 here for nothing selected; nothing in this class keeps it in
        /// step with SelectedItem.
        /// </summary>
        public long SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                NotifyOfPropertyChange(nameof(SelectedIndex));
            }
        }

        public string SearchString
        {
            get => _searchString;
            private set
            {
                // Unlike Items, an unchanged search string raises no notification.
                if (_searchString == value)
                {
                    return;
                }
                _searchString = value;
                NotifyOfPropertyChange(nameof(SearchString));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
