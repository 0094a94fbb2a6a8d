using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The client's application: it keeps the settings (as 038's ClientApp does) and opens the
    // connection dialog on the stored connection settings.
    public class App : Application, IApplicationSettingsProvider
    {
        private static readonly string SettingsFolder = Environment.GetEnvironmentVariable("PILOT_LINUX_SETTINGS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welletec", "ThreeDStorageLinux");

        private LinuxApplicationSettings _settings;

        public IApplicationSettings Settings => _settings;
        public string DriveLabel => "Pilot-Storage";
        public string ProductName => "Pilot-Storage";
        public static string SettingsFile => Path.Combine(SettingsFolder, "settings.json");
        public static string LocalCachePath => Path.Combine(SettingsFolder, "cache");

        public void SaveSettings()
        {
            _settings.Save(SettingsFile);
        }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            _settings = LinuxApplicationSettings.Load(SettingsFile);
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = CreateConnectionDialog();
                // APP-START
            }
            base.OnFrameworkInitializationCompleted();
        }

        // The connection dialog on the stored connection settings; OK stores what it holds.
        public ConnectionDialogView CreateConnectionDialog()
        {
            var view = new ConnectionDialogView();
            view.DataContext = new ConnectionDialogViewModel(new ConnectionSettingsStore(this), view,
                view.FindControl<ProxyView>("proxy"), new ServerUriValidationStrategy(), new NoOidcAuthHandler(),
                validated => validated());
            return view;
        }

        // Sign-in through an OpenID provider is not available here: no provider is configured.
        private class NoOidcAuthHandler : IOidcAuthHandler
        {
            public bool IsOidcSignedIn => false;
            public string CurrentUserName => null;
            public Task AuthOidcAsync(ConnectionParams connectionParams) => throw new NotSupportedException("No OpenID provider is configured for this client.");
            public Task LogoutOidcAsync() => Task.CompletedTask;
        }
    }
}
