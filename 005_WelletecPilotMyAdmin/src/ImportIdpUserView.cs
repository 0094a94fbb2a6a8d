/*
 * Hosts the IdP user grid and keeps the owner window's placement and the grid's column layout
 * between sessions. On load it finds the enclosing Window, restores the saved settings and applies
 * the window state to it. On unload or dispatcher shutdown it reads the window state back and
 * saves. Grid selection changes are passed to the view model's SelectedUsers.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin
{
    public partial class ImportIdpUserView : UserControl, ISupportSettingsSerialization
    {
        /// <summary>
        /// Set in ViewLoaded. Until then SaveState returns early, so an unload that comes before a
        /// load writes nothing.
        /// </summary>
        private Window _ownerWindow;

        public ImportIdpUserView()
        {
            InitializeComponent();

            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();
            // Saving happens on shutdown as well as on Unloaded, so state is written either way. A
            // second save writes the same values again.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting]
        public WindowStateS SavedState { get; set; }

        [SerializableSetting(Version = 1)]
        public GridLayoutInfoS GridLayout
        {
            get => GridLayoutInfoS.FromDataGrid(this.idpUsersDataGrid);
            // There is no backing field: reading captures the live grid's columns, and restoring
            // applies straight to them.
            set => GridLayoutInfoS.ApplyToDataGrid(this.idpUsersDataGrid, value);
        }

        private ImportIdpUserViewModel ViewModel => (ImportIdpUserViewModel)this.DataContext;

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = this.FindParent<Window>();
            // This must run before ApplyToWindow, because SavedState is only filled in by this
            // restore.
            SettingsSerializer.Current.Restore(this);   // deserialises SavedState and GridLayout
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            this.Focus();
        }

        private void SaveState()
        {
            if (_ownerWindow == null)
                return;
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);      // persists SavedState and GridLayout
        }

        private void OnUsersDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // DataContext may still be unset here. Cast is deferred, so the view model holds a
            // live view over SelectedItems, and each assignment is a new object that never equals
            // the old one.
            if (ViewModel != null)
                ViewModel.SelectedUsers = this.idpUsersDataGrid.SelectedItems.Cast<IdpUserViewModel>();
        }

        // --- ISupportSettingsSerialization ---
        string ISupportSettingsSerialization.UniqueName => "Import IdP Users Dialog";

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // This default layout, sorted ascending by the first column, is used when no layout
            // has been stored.
            defaultValuesByName[nameof(GridLayout)] =
                GridLayoutInfoS.GetSortByFirstColumnLayout(ListSortDirection.Ascending);
        }

        /// <summary>
        /// Returns false for every version, so no stored value is converted here.
        /// </summary>
        bool ISupportSettingsSerialization.Convert(ref object value, int version) => false;
    }
}
