using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Switches the main window between the database list, the server settings and an opened
    /// database.
    /// </summary>
    class NavigationService : INavigationService
    {
        private readonly MainWindow _window;
        private readonly IDialogService _dialogService;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly IAdminContextOwner _contextOwner;

        public NavigationService(MainWindow window, IDialogService dialogService, IConnectionSettingsStore connectionSettingsStore,
            IAdminContextOwner contextOwner)
        {
            _window = window;
            _dialogService = dialogService;
            _connectionSettingsStore = connectionSettingsStore;
            _contextOwner = contextOwner;
            CreateDatabaseCommand = new DelegateCommand(CreateDatabase);
        }

        /// <summary>
        /// Opens the new database dialog (005's DatabaseEditView over DatabaseCreateViewModel).
        /// </summary>
        public ICommand CreateDatabaseCommand { get; }

        public DatabaseListControlViewModel DatabaseList { get; set; }

        public void NavigateToDatabase(DatabaseInfo database)
        {
            try
            {
                var databaseContext = _contextOwner.Context.ServerAdministrator.OpenDatabase(database.Name, database.Id);
                var orgStructure = new OrgStructureViewModel(databaseContext, new ContextDispatcher(_window.Dispatcher), false);
                _window.ShowPage(new DatabasePageViewModel(databaseContext, orgStructure, this, _dialogService), "Database");
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void CreateDatabase()
        {
            var viewModel = new DatabaseCreateViewModel(_contextOwner.Context.ServerAdministrator, _connectionSettingsStore, _dialogService);
            var view = new DatabaseEditView { ViewModel = viewModel, Owner = _window };
            viewModel.CloseRequested += (s, result) => view.DialogResult = result;
            view.ShowDialog();
        }

        public void BackToDatabaseList()
        {
            _window.ShowPage(DatabaseList, "DatabaseList");
        }

        public void NavigateToServerSettings()
        {
            var serverSettings = new ServerSettingsControlViewModel(_connectionSettingsStore, this, _contextOwner,
                Enumerable.Empty<ITitleProvider>());
            _window.ShowPage(serverSettings, "ServerSettings");
        }

        public void NavigateToReservedConnections(AbstractWorkplace workplace)
        {
            NavigateToServerSettings();
        }
    }
}
