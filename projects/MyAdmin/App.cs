using System;
using System.Windows;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Connects the admin context to the server as the server administrator given at the start,
    /// then shows the main window with the server's database list.
    /// </summary>
    public class App : Application
    {
        private readonly ConnectionParams _connectionSettings;
        private AdminContextOwner _contextOwner;

        public App(string server, string login, string password)
        {
            _connectionSettings = new ConnectionParams { Server = server, UserName = login, Password = password.ConvertToSecureString() };
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var dialogService = new DialogService();
            var connectionSettingsStore = new ConnectionSettingsStore(_connectionSettings);
            _contextOwner = new AdminContextOwner(connectionSettingsStore);
            try
            {
                _contextOwner.ConnectAsync().GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                dialogService.ShowError(exception.Message);
                Shutdown(1);
                return;
            }

            var mainWindow = new MainWindow();
            var navigationService = new NavigationService(mainWindow, dialogService, connectionSettingsStore, _contextOwner);
            navigationService.DatabaseList = new DatabaseListControlViewModel(dialogService, connectionSettingsStore,
                _contextOwner, navigationService, new ExportSettings());
            navigationService.BackToDatabaseList();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _contextOwner?.Dispose();
            base.OnExit(e);
        }
    }
}
