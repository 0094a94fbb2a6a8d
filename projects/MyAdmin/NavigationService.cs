using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings;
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
            // The server settings' pages are shown by 005's views.
            _window.Resources.Add(new DataTemplateKey(typeof(GeneralServerSettingsViewModel)),
                new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(GeneralServerSettingsView)) });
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
            var pages = new ITitleProvider[]
            {
                new GeneralServerSettingsViewModel("Administrators", _contextOwner.Context.ServerAdministrator, _dialogService)
            };
            var serverSettings = new ServerSettingsControlViewModel(_connectionSettingsStore, this, _contextOwner, pages);
            _window.ShowPage(serverSettings, "ServerSettings");
        }

        public void NavigateToReservedConnections(AbstractWorkplace workplace)
        {
            NavigateToServerSettings();
        }
    }
}
