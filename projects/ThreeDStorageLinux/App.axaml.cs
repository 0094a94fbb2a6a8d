using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.SettingsSerialization;
using Welletec.Pilot.Core;
using ConnectionStateEventArgs = Welletec.Pilot.Common.Connection.ConnectionStateEventArgs;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Data;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.Fuse;
using Welletec.Pilot.Client.Tools;
using Avalonia.Threading;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.ClientExceptionHandler;
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel.ViewModels;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The client's application: it keeps the settings (as 038's ClientApp does) and opens the
    // connection dialog on the stored connection settings.
    public class App : Application, IApplicationSettingsProvider, IUserNameProvider, ISupportExit, IAuthorisationRequest
    {
        private static readonly string SettingsFolder = Environment.GetEnvironmentVariable("PILOT_LINUX_SETTINGS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Welletec", "ThreeDStorageLinux");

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
                var dialog = CreateConnectionDialog();
                desktop.MainWindow = dialog;
                // APP-START
                // OK of the connection dialog connects on the settings it stored; Cancel ends the client.
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Quit and SIGTERM both end here: the drive is unmounted and the client core disposed.
                desktop.Exit += (sender, e) => Disconnect();
                _sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal =>
                {
                    signal.Cancel = true;
                    Dispatcher.UIThread.Post(() => desktop.Shutdown());
                });
                dialog.ShowDialog<bool>().ContinueWith(ok =>
                {
                    if (ok.Result)
                        Connect();
                    else
                        desktop.Shutdown();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            base.OnFrameworkInitializationCompleted();
        }

        private PosixSignalRegistration _sigterm;

        // The connection dialog on the stored connection settings; OK stores what it holds (through
        // the open-files check given, if any).
        public ConnectionDialogView CreateConnectionDialog(Action<Action> openFilesValidator = null)
        {
            var view = new ConnectionDialogView();
            view.DataContext = new ConnectionDialogViewModel(new ConnectionSettingsStore(this), view,
                view.FindControl<ProxyView>("proxy"), new ServerUriValidationStrategy(), new NoOidcAuthHandler(),
                openFilesValidator ?? (validated => validated()));
            return view;
        }

        private readonly ConnectionListener _connectionListener = new ConnectionListener();
        private LinuxContextWrapper _contextWrapper;
        private ConsoleConnectionView _connectionView;
        private ConnectionViewController _connectionViewController;

        // Builds the client core (048's Context and 062's repository) on the stored connection
        // settings, as 006's LinuxContextWrapper does; the connection's states are printed.
        // The settings folder of the person on the server: server and login, as 038's ClientApp names it.
        public string UserName =>
            $"{Settings.ConnectionSettings.Server}-{Settings.ConnectionSettings.UserName.TrimQuotes()}".RemoveInvalidFileNameCharacters();

        public void Connect()
        {
            // The client's settings (the database keeper's among them), as 038's ClientApp sets them.
            LayoutSerializer.SetApplicationSettingsSerializer(new SettingsSerializer(new SettingsStoreFactory(this, LocalCachePath),
                new CommonKnownTypeProvider(), ProductName));
            var exceptionListener = new PrintingExceptionListener();
            var credentials = ConnectionCredentials.GetConnectionCredentials(_settings.ConnectionSettings);
            Directory.CreateDirectory(LocalCachePath);
            _contextWrapper = new LinuxContextWrapper(_connectionListener, exceptionListener, new DummyDispatcher());
            HandleUnhandledExceptions();
            // 006's connection controller shows the connection's states on the application view
            // model and the tray (the listener holds its handler weakly, so the App keeps the controller).
            // The view and the tray that reads it are made once; each connection has a controller of
            // its own on its context, the one before detached, so one state is shown.
            if (_connectionView == null)
                _connectionView = new ConsoleConnectionView(() => _contextWrapper, this, this);
            _connectionView.Login = _settings.ConnectionSettings.UserName;
            CreateTray(_connectionView);
            _connectionViewController?.Detach();
            _connectionViewController = new ConnectionViewController(_connectionView, _connectionListener, this, _contextWrapper, Tray);
            _connectionViewController.CreateContext();
            _contextWrapper.BuildContext(credentials, exceptionListener, null, new ConnectionSettingsStore(this),
                new Client.EventAggregator(), LocalCachePath,
                // The context calls this under its lock; the drive is mounted on the UI thread,
                // which holds none (the drive waits for the connection events' lock).
                () => Dispatcher.UIThread.Post(() =>
                {
                    _connectionViewController.OnRepositoryInitialized();
                    Console.WriteLine($"Connected to {credentials.ServerUrl} as {_contextWrapper.GetRepository().CurrentPerson()?.DisplayName}");
                    MountDrive(exceptionListener);
                }));
        }

        // The drive is unmounted and the client core disposed (on exit and before reconnecting).
        internal void Disconnect()
        {
            _storage?.Dispose();
            _storage = null;
            _contextWrapper?.Dispose();
            _contextWrapper = null;
            Commands = null;
            if (Tray != null)
                Tray.Commands = null;
        }

        // An exception the UI thread leaves unhandled goes to 006's exception handler, which shows it
        // in the exception dialog (as 038's ClientApp does); the client goes on.
        internal IDialogService DialogService { get; private set; }
        private ClientExceptionHandler _clientExceptionHandler;

        private void HandleUnhandledExceptions()
        {
            if (_clientExceptionHandler != null)
                return;
            DialogService = new LinuxDialogService(ProductName, CreateConnectionDialog);
            _clientExceptionHandler = new ClientExceptionHandler(DialogService, _contextWrapper);
            Dispatcher.UIThread.UnhandledException += (sender, e) =>
            {
                _clientExceptionHandler.Process(e.Exception);
                e.Handled = true;
            };
        }

        private PilotStorage _storage;

        internal PilotStorage Storage => _storage;
        internal LinuxContextWrapper ContextWrapper => _contextWrapper;

        // The drive: 057's FUSE file system on 079's PilotStorage, mounted on the client core
        // (the folder ~/Pilot-Storage); it is unmounted when the client ends.
        private void MountDrive(IExceptionListener exceptionListener)
        {
            _storage = new PilotStorage(new FuseVirtualFileSystemFactory(), new LinuxPlatformSpecifics(), exceptionListener,
                new NoItemStateListeners(), DriveLabel);
            try
            {
                var dialogService = new LinuxPilotStorageDialogService();
                _storage.Mount(_contextWrapper, new DefaultChunkSizeStrategy(), null, dialogService);
                Console.WriteLine($"Drive mounted at {_storage.MountPoint}");
                Commands = CreateDriveCommands(_storage, _contextWrapper, dialogService, this, this);
                Dispatcher.UIThread.Post(() => Tray.Commands = Commands);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error: the drive is not mounted: {ex.Message}");
            }
        }

        // The client's tray (006's TrayController on an Avalonia tray icon), its changes on the UI thread;
        // made once, on the first connection.
        internal LinuxTrayController Tray { get; private set; }

        private void CreateTray(ApplicationViewModel viewModel)
        {
            if (Tray != null)
                return;
            Tray = new LinuxTrayController(viewModel, new UiThreadDispatcher());
            TrayIcon.SetIcons(this, new TrayIcons { Tray.TrayIcon });
        }

        // The drive's commands (its context menu and what the menu items run), as 038's client makes
        // them for its shell. The Linux menu offers no extension or task items, so neither an
        // extension filler nor task templates are given.
        public CommandsController Commands { get; private set; }

        public static CommandsController CreateDriveCommands(IPilotStorage storage, IContextWrapper context,
            IPilotStorageDialogService dialogService, ISupportExit supportExit, IAuthorisationRequest authorisationRequest)
        {
            return new CommandsController(storage, dialogService, context, null, supportExit, new DummyDispatcher(), null, authorisationRequest);
        }

        // The menu's quit item ends the client (the drive is unmounted on exit); with files open on
        // the drive, 006's open-files panel asks first.
        public void RequestExit()
        {
            Dispatcher.UIThread.Post(() =>
            {
                void Quit() => (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
                var openedFiles = _storage?.OpenedFilesMonitor;
                if (openedFiles != null && openedFiles.GetOpenedFileNames().Any())
                    DialogService.ShowOpenFilesDialog(new QuitingOpenFilesPanelViewModel(openedFiles, Quit), _storage.MountPoint);
                else
                    Quit();
            });
        }

        // The menu's connection settings item opens the connection dialog through the dialog
        // service; OK stores the settings and reconnects on them, after 006's open-files panel
        // when files are open on the drive.
        public void RequestAuth()
        {
            Dispatcher.UIThread.Post(() => DialogService.ShowConnectionSettingsDialog(applySettings =>
            {
                void Reconnect()
                {
                    applySettings();
                    Disconnect();
                    Connect();
                }
                var openedFiles = _storage?.OpenedFilesMonitor;
                if (openedFiles != null && openedFiles.GetOpenedFileNames().Any())
                    DialogService.ShowOpenFilesDialog(new ReconnectingOpenFilesPanelViewModel(openedFiles, Reconnect), _storage.MountPoint);
                else
                    Reconnect();
            }, new NoOidcAuthHandler()));
        }

        // The Linux client has no shell to tell of the drive's item changes.
        private class NoItemStateListeners : IProjectItemStateListenerFactory
        {
            public IEnumerable<IProjectItemStateListener> CreateListeners(IPilotStorageInfo pilotStorageInfo) => new IProjectItemStateListener[0];
        }

        // The client's errors go to its output.
        private class PrintingExceptionListener : IExceptionListener
        {
            public bool HandleError(Exception ex)
            {
                Console.Error.WriteLine($"Error: {ex.Message}");
                return true;
            }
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
