/*
 * Code-behind for the task viewer view that saves and restores the layout grid's sizes through the
 * settings serializer. On load it finds the named layout grid and then restores the settings,
 * which the GridInfo setter applies to that grid. Settings are saved on unload and again when the
 * dispatcher starts shutting down. Selection changes from the inner list view are passed to the
 * view model, and a command shows and focuses the search box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Interaction logic for TaskViewer.xaml
    /// </summary>
    [Obsolete]
    internal partial class TaskViewer : ISupportSettingsSerialization
    {
        private Grid _layoutRoot;

        public TaskViewer()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Saving at shutdown keeps the layout even when the window closes without Unloaded
            // being raised first.
            Dispatcher.SubscribeShutdownStarted(this, o => o.SaveState());
        }

        public ICommand FocusSearchBoxCommand
        {
            get
            {
                // A new DelegateCommand is built on each get. It does nothing if no child named
                // "searchEdit" is found.
                return new DelegateCommand(() =>
                {
                    var searchBox = this.FindChildByName<SearchBox>("searchEdit");
                    if (searchBox != null)
                    {
                        searchBox.Visibility = Visibility.Visible;
                        searchBox.Focus();
                        searchBox.UpdatePopup();
                    }
                });
            }
        }

        public TaskViewerViewModel ViewModel
        {
            get { return DataContext as TaskViewerViewModel; }
        }

        /// <summary>
        /// Before the grid is located on load, the getter returns an empty GridInfoS and the setter
        /// ignores the value, so the grid must be found before Restore runs.
        /// </summary>
        [SerializableSetting(Version = 6)]
        public GridInfoS GridInfo
        {
            get
            {
                return _layoutRoot == null ? new GridInfoS() : GridInfoS.FromGrid(_layoutRoot);
            }
            set
            {
                if (_layoutRoot != null)
                {
                    GridInfoS.ApplyToGrid(_layoutRoot, value);
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Only selection events that come from a GenericListView are forwarded, so other
            // selectors inside the view are ignored.
            var listView = e.OriginalSource as GenericListView;
            if (listView == null)
            {
                return;
            }
            ViewModel.SetSelectedNodes(listView.SelectedItems);
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The grid lookup must come before Restore, because restoring goes through the
            // GridInfo setter, which needs _layoutRoot.
            _layoutRoot = this.FindChildByName<Grid>("taskViewerLayoutRoot");
            SettingsSerializer.Current.Restore(this);
        }

        string ISupportSettingsSerialization.UniqueName
        {
            // The view model's SerializationId is appended so that each viewer keeps its own
            // settings. With no view model, only the prefix is used.
            get { return "TaskViewerView" + ViewModel?.SerializationId; }
        }

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Defaults can be supplied only once the grid has been found; otherwise no GridInfo
            // default is registered.
            if (_layoutRoot != null)
            {
                defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(_layoutRoot));
            }
        }

    }
}
