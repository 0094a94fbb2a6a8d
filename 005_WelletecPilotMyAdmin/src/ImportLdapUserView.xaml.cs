/*
 * Code-behind for an LDAP user import dialog that keeps its host window's placement and the users
 * grid layout as per-user settings, and passes grid selection to the view model. On Loaded it
 * finds the parent window, restores the settings through SettingsSerializer, then applies the
 * restored window state. On Unloaded or dispatcher shutdown it captures the window state and
 * saves. The file also holds the row types shown in the grid, which wrap an LdapUser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    public partial class ImportLdapUserView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public ImportLdapUserView()
        {
            InitializeComponent();
			Loaded += ViewLoaded;
            Unloaded += (s, a) => { SaveState(); };
            // Saving on shutdown too covers the case where the dialog is still open when the
            // application exits.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting(StoreKind.User, false)]
        public WindowStateS SavedState { get; set; }

        [SerializableSetting(StoreKind.User, false, Version = 1)]
        public GridLayoutInfoS GridLayout
        {
            // The layout is read from and written to the live DataGrid, so the serializer sees the
            // grid's current columns.
            get { return GridLayoutInfoS.FromDataGrid(ldapUsersDataGrid); }
            set { GridLayoutInfoS.ApplyToDataGrid(ldapUsersDataGrid, value); }
        }

        private ImportLdapUserViewModel ViewModel
        {
            get { return (ImportLdapUserViewModel) DataContext; }
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = this.FindParent<Window>();
            
            SettingsSerializer.Current.Restore(this);

            // This must follow Restore, which is what fills SavedState.
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
			Focus();
        }

        private void SaveState()
        {
            // Before Loaded has run there is no window, so nothing is saved.
            if (_ownerWindow == null)
                return;
            
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

         private void OnUsersDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.SelectedUsers = ldapUsersDataGrid.SelectedItems.Cast<LdapUserViewModel>();
        }

        string ISupportSettingsSerialization.UniqueName {
            get { return "Import LDAP Users Dialog"; }
        }

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // This is used when no stored layout exists: the grid is sorted ascending by its first
            // column.
            defaultValuesByName[nameof(GridLayout)] = GridLayoutInfoS.GetSortByFirstColumnLayout(ListSortDirection.Ascending);
        }

        bool ISupportSettingsSerialization.Convert(ref object value, int version)
        {
            return false;
        }
    }

    internal abstract class UserViewModelBase
    {
        public abstract string Name { get; }
        public abstract string DisplayName { get; }
        public string OrgUnits { get; set; }
    }
    
    internal class LdapUserViewModel : UserViewModelBase
    {
        public override string Name { get { return User.UidLogin; } }
        public override string DisplayName { get { return User.DisplayName; } }
        public LdapUser User { get; }

        public LdapUserViewModel(LdapUser user)
        {
            User = user;
            // Org units are flattened for display, e.g. ["Sales", "EU"] becomes "Sales, EU".
            OrgUnits = string.Join(", ", user.OrgUnits);
        }
    }
}
