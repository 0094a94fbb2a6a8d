using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.MyAdmin.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Connects the admin context to the server as the server administrator given at the start,
    /// then shows the main window with the server's database list.
    /// </summary>
    public class App : Application, IUserNameProvider, IApplicationSettingsProvider
    {
        private readonly ConnectionParams _connectionSettings;
        private AdminContextOwner _contextOwner;

        public App(string server, string login, string password)
        {
            _connectionSettings = new ConnectionParams { Server = server, UserName = login, Password = password.ConvertToSecureString() };
        }

        /// <summary>
        /// The administrator signed in: the views keep their user-specific settings under it.
        /// </summary>
        public string UserName => _connectionSettings.UserName;

        /// <summary>
        /// MyAdmin's own settings, restored at the start; language and theme take effect on the next
        /// start.
        /// </summary>
        public ApplicationSettings Settings { get; private set; }

        public void SaveSettings()
        {
            SettingsSerializer.Current.Save(Settings);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            LayoutSerializer.SetApplicationSettingsSerializer(new SettingsSerializer(new SettingsStoreFactory(this),
                new MyAdminKnownTypeProvider(), "MyAdmin"));
            Settings = new ApplicationSettings();
            SettingsSerializer.Current.Restore(Settings);
            var culture = Settings.Language != null ? new CultureInfo(Settings.Language) : ApplicationCultureInfo.GetCurrentCultureFromSupported();
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            var dialogService = new DialogService(new ContextDispatcher(Dispatcher));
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
            mainWindow.DataContext = navigationService;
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
