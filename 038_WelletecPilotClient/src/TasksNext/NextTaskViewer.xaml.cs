/*
 * Persists the task viewer's grid layout through the shared settings serializer. OnLoaded first
 * locates the layout grid and then restores saved settings, and the view saves them again on
 * Unloaded and at dispatcher shutdown. The GridInfo property is the value that gets serialized; it
 * reads and writes the grid only once the grid has been found. The settings key is built from a
 * fixed prefix plus the view model's serialization id.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext
{
    internal partial class NextTaskViewer : ISupportSettingsSerialization
    {
        private Grid _layoutRoot;

        public NextTaskViewer()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // State is saved when the dispatcher shuts down, as well as on Unloaded.
            Dispatcher.SubscribeShutdownStarted(this, o => o.SaveState());
        }

        public ICommand FocusSearchBoxCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new DelegateCommand(
                    () =>
                    {
                        var searchBox = this.FindChildByName<Theme.Controls.SearchBox.SearchBox>("searchEdit");
                        if (searchBox != null)
                        {
                            // The search box may be hidden, so it is made visible before taking
                            // focus and showing its popup.
                            searchBox.Visibility = Visibility.Visible;
                            searchBox.Focus();
                            searchBox.UpdatePopup();
                        }
                    });
            }
        }

        public NextTaskViewerViewModel ViewModel
        {
            get { return DataContext as NextTaskViewerViewModel; }
        }

        [SerializableSetting(StoreKind.User, Version = 7)]
        public GridInfoS GridInfo
        {
            // Until OnLoaded sets _layoutRoot, reads return an empty GridInfoS and writes are
            // ignored. This is why Restore must run only after the grid has been looked up.
            get { return _layoutRoot == null ? new GridInfoS() : GridInfoS.FromGrid(_layoutRoot); }
            set
            {
                if (_layoutRoot != null)
                    GridInfoS.ApplyToGrid(_layoutRoot, value);
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel?.SetSelectedNodes(((ListBox)sender).SelectedItems);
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
            _layoutRoot = this.FindChildByName<Grid>("taskViewerLayoutRoot");
            // Must follow the grid lookup above; otherwise the restored GridInfo setter would find
            // no grid and drop the value.
            SettingsSerializer.Current.Restore(this);
        }

        string ISupportSettingsSerialization.UniqueName
        {
            // With no view model the key is just the prefix. Otherwise the id keeps separate
            // viewers' layouts apart.
            get { return "NextTaskViewerView" + ViewModel?.SerializationId; }
        }

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // A default is offered only when the grid exists. Before loading, no GridInfo default
            // is registered.
            if (_layoutRoot != null)
                defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(_layoutRoot));
        }

        bool ISupportSettingsSerialization.Convert(ref object value, int version)
        {
            // Returning false means stored values from other setting versions are not converted.
            return false;
        }
    }
}
