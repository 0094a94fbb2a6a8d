using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.FullscreenView
{
    /// <summary>
    /// The strip of the full-screen window (its XAML's FullscreenListViewModel): the documents of
    /// the open folder, the one shown (SelectedIndex), the toolbar (navigation, previous, next)
    /// and whether the navigation panel is shown.
    /// </summary>
    public class FullscreenObjectsViewModel : PropertyChangedBase
    {
        private int _selectedIndex = -1;
        private bool _showNavigation;

        public FullscreenObjectsViewModel(List<ToolbarItem> toolbarItems)
        {
            Toolbar = new ToolbarModel(toolbarItems);
        }

        public event EventHandler SelectedIndexChanged;

        public ObservableCollection<INodeViewModel> Objects { get; } = new ObservableCollection<INodeViewModel>();

        public ToolbarModel Toolbar { get; }

        public INodeViewModel SelectedItem => _selectedIndex >= 0 && _selectedIndex < Objects.Count ? Objects[_selectedIndex] : null;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                NotifyOfPropertyChange(nameof(SelectedIndex));
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ShowNavigation
        {
            get { return _showNavigation; }
            set
            {
                _showNavigation = value;
                NotifyOfPropertyChange(nameof(ShowNavigation));
            }
        }

        /// <summary>
        /// The folder's documents; the selected one is shown (the first where it is not among them).
        /// </summary>
        public void SetObjects(IEnumerable<INodeViewModel> objects, INodeViewModel selected)
        {
            var list = objects.ToList();
            var index = selected == null ? -1 : list.IndexOf(selected);
            if (list.SequenceEqual(Objects) && index == -1)
                return;
            _selectedIndex = -1;
            Objects.Clear();
            foreach (var item in list)
                Objects.Add(item);
            SelectedIndex = index >= 0 ? index : (Objects.Count > 0 ? 0 : -1);
        }

        public class ToolbarModel
        {
            public ToolbarModel(List<ToolbarItem> items)
            {
                Items = items;
            }

            public List<ToolbarItem> Items { get; }
        }
    }
}
