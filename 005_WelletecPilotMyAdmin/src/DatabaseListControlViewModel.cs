/*
 * Backs a database list control by owning a DatabaseViewerViewModel and feeding it the current
 * server administrator, its database list and the configured server name. That refresh runs once
 * in the constructor and again each time the context owner raises ConnectionRestored. The refresh
 * reads _contextOwner.Context anew on every call, so a replaced context is picked up. The
 * server-settings command only hands off to the navigation service.
 */
using System.Windows.Input;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.MyAdmin.ImportExportConfig;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin
{
    class DatabaseListControlViewModel : PropertyChangedBase
    {
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly INavigationService _navigationService;
        private readonly IAdminContextOwner _contextOwner;

        private string _serverName;

        private readonly DelegateCommand _serverSettingsCommand;
        private DatabaseViewerViewModel _databaseViewerViewModel;

        public ICommand ServerSettingsCommand
        {
            get { return _serverSettingsCommand; }
        }

        public DatabaseViewerViewModel DatabaseViewerViewModel
        {
            get { return _databaseViewerViewModel; }
            set
            {
                _databaseViewerViewModel = value;
                NotifyOfPropertyChange(nameof(DatabaseViewerViewModel));
            }
        }
        
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                // The early return skips raising PropertyChanged when a refresh yields the same
                // server name.
                if (_serverName == value) return;
                _serverName = value;
                NotifyOfPropertyChange(nameof(ServerName));
            }
        }

        public DatabaseListControlViewModel(IDialogService dialogService, IConnectionSettingsStore connectionSettingsStore, 
            IAdminContextOwner contextOwner, INavigationService navigationService, IExportedItemsFilterSettings exportSettings)
        {
            _connectionSettingsStore = connectionSettingsStore;
            _contextOwner = contextOwner;
            _navigationService = navigationService;

            // The viewer must exist before the first InitWithNewContext call below, which
            // dereferences it.
            this.DatabaseViewerViewModel = new DatabaseViewerViewModel(dialogService, connectionSettingsStore, 
                exportSettings, navigationService);
            // The handler captures this, so the context owner keeps this view model reachable for
            // as long as the subscription stays.
            contextOwner.ConnectionRestored += (s, a) =>
            {
                InitWithNewContext();
            };
            InitWithNewContext();
            
            // Until this line runs, ServerSettingsCommand returns null.
            _serverSettingsCommand = new DelegateCommand(ShowServerSettings);
        }

        private void InitWithNewContext()
        {
            // The administrator is set before the database list, and both come from the same
            // Context read at this moment.
            this.DatabaseViewerViewModel.SetServerAdministration(_contextOwner.Context.ServerAdministrator);
            this.DatabaseViewerViewModel.SetDatabaseCollection(_contextOwner.Context.ServerAdministrator.GetDatabaseList());
            this.ServerName = _connectionSettingsStore.ConnectionSettings.Server;
        }

        private void ShowServerSettings()
        {
            _navigationService.NavigateToServerSettings();
        }
    }
}
