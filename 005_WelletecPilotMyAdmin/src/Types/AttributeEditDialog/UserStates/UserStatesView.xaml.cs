/*
 * Hosts the user states grid and stores its layout, along with the owning window's state, through
 * SettingsSerializer under the name StatesView. On load it finds the owning window, binds
 * Ctrl+Shift+N to the view model's create command, restores the saved settings and applies the
 * saved window state. On unload it captures the window state and saves. GridLayout reads and
 * writes the data grid directly, so serialization reflects the live columns.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    public partial class UserStatesView : UserControl, ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public UserStatesView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public void ScrollToItem(UserStateNodeViewModel item)
        {
            // Queued at Loaded priority instead of running at once, so it executes after pending
            // work of higher priority.
            Dispatcher.RunAsync(() =>
            {
                userStatesDataGrid.ScrollIntoView(item);
            }, DispatcherPriority.Loaded);
        }

        #region ISupportSettingsSerialization
        [SerializableSetting]
        public WindowStateS SavedState { get; set; }

        [SerializableSetting]
        public GridLayoutInfoS GridLayout
        {
            get { return GridLayoutInfoS.FromDataGrid(userStatesDataGrid); }
            set { GridLayoutInfoS.ApplyToDataGrid(userStatesDataGrid, value); }
        }

        public string UniqueName => "StatesView";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Without saved settings, the grid starts sorted ascending by its first column.
            defaultValuesByName["GridLayout"] = GridLayoutInfoS.GetSortByFirstColumnLayout(ListSortDirection.Ascending);
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
        #endregion

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Only a view that found an owning window on load saves its settings.
            if (_ownerWindow == null)
                return;

            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _ownerWindow = this.FindParent<Window>();
            var viewModel = DataContext as UserStatesViewModel;
            if (viewModel != null)
            {
                // _ownerWindow is used here without a null check, so a view whose DataContext is a
                // UserStatesViewModel must be loaded inside a Window.
                _ownerWindow.InputBindings.Add(new KeyBinding(viewModel.CreateCommand, Key.N,
                    ModifierKeys.Control | ModifierKeys.Shift));
            }

            // Restore runs first because it fills SavedState, which the next line then applies to
            // the window.
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
        }
    }
}
