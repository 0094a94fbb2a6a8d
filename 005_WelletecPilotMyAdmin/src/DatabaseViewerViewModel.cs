/*
 * Keeps an observable list of the server's databases in step with the connected server
 * administration. SetServerAdministration moves the UpdatedDatabases subscription to the new
 * administrator. Each notice reloads the whole list through GetDatabaseList on the synchronization
 * context captured at construction, and SetDatabaseCollection rebuilds the list while keeping the
 * selection where it can. The open command is enabled only while a database is selected, and it
 * hands that database to the navigation service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.ImportExportConfig;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The list of the server's databases: kept up to date from the server administration's
    /// notices, and the selected one opened through navigation.
    /// </summary>
    class DatabaseViewerViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly IExportedItemsFilterSettings _exportSettings;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Captured from the constructing thread; it is null when that thread has no
        /// synchronization context, and reloads then run on the notifying thread.
        /// </summary>
        private readonly SynchronizationContext _uiContext;
        private readonly DelegateCommand _openDatabaseCommand;

        private IServerAdministrator _serverAdministrator;
        private DatabaseInfo _selectedDatabase;

        public DatabaseViewerViewModel(IDialogService dialogService, IConnectionSettingsStore connectionSettingsStore,
            IExportedItemsFilterSettings exportSettings, INavigationService navigationService)
        {
            _dialogService = dialogService;
            _connectionSettingsStore = connectionSettingsStore;
            _exportSettings = exportSettings;
            _navigationService = navigationService;
            _uiContext = SynchronizationContext.Current;

            Databases = new ObservableCollection<DatabaseInfo>();
            // CanExecute depends on SelectedDatabase, so the SelectedDatabase setter raises the
            // change.
            _openDatabaseCommand = new DelegateCommand(OpenDatabase, () => SelectedDatabase != null);
        }

        public ObservableCollection<DatabaseInfo> Databases { get; private set; }

        public DatabaseInfo SelectedDatabase
        {
            get { return _selectedDatabase; }
            set
            {
                _selectedDatabase = value;
                NotifyOfPropertyChange(nameof(SelectedDatabase));
                _openDatabaseCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand OpenDatabaseCommand
        {
            get { return _openDatabaseCommand; }
        }

        public void SetServerAdministration(IServerAdministrator serverAdministrator)
        {
            // The old administrator's handler is removed first, so switching servers, or passing
            // the same one again, leaves a single subscription.
            if (_serverAdministrator != null)
                _serverAdministrator.UpdatedDatabases -= OnUpdatedDatabases;
            _serverAdministrator = serverAdministrator;
            _serverAdministrator.UpdatedDatabases += OnUpdatedDatabases;
        }

        /// <summary>
        /// Replaces the list; the selected database stays selected while the server still has it.
        /// </summary>
        public void SetDatabaseCollection(IEnumerable<AdminDatabaseInfo> databases)
        {
            // The selection is saved before the list is cleared and then looked up among the new
            // items, which are new objects.
            var selected = SelectedDatabase;
            Databases.Clear();
            foreach (var database in databases)
                Databases.Add(new DatabaseInfo { Id = database.Id, Name = database.Name, State = database.State });
            // If the selected database is still listed, its new item, matched with
            // DatabaseInfoComparer, is selected; if the server dropped it, the selection becomes
            // null and the open command is disabled.
            SelectedDatabase = selected == null
                ? null
                : Databases.FirstOrDefault(x => new DatabaseInfoComparer().Equals(x, selected));
        }

        // The server's notices come on the connection's thread; the list is read again on the
        // thread that shows it.
        private void OnUpdatedDatabases(object sender, EventArgs e)
        {
            // The sender is the administrator that raised the notice, so the reload asks that same
            // server for its list.
            var administrator = (IServerAdministrator)sender;
            if (_uiContext == null)
                Reload(administrator);
            else
                _uiContext.Post(_ => Reload(administrator), null);
        }

        private void Reload(IServerAdministrator administrator)
        {
            try
            {
                // An error from GetDatabaseList is shown as a message instead of reaching whoever
                // raised the notice.
                SetDatabaseCollection(administrator.GetDatabaseList());
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void OpenDatabase()
        {
            _navigationService.NavigateToDatabase(SelectedDatabase);
        }
    }
}
