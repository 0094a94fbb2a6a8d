using System;
using System.Diagnostics;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.UnsavedChangesService;
using Welletec.Pilot.Client.UserProfile;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using log4net;
using System.Threading;
using IConnectionListener = Welletec.Pilot.LocalStorage.IConnectionListener;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using LicenseExternalData = Welletec.Pilot.DataClasses.LicenseExternalData;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The main window's view model that every client program (Pilot, PilotICE, 3D-Storage)
    /// derives from: it builds the client context from the connection settings, shows the
    /// connection state in the window and the tray, and holds the commands of the tray menu and
    /// the main menu. Exiting unloads it and raises ViewModelUnloaded; ViewModelInitialized is
    /// raised once the repository is ready.
    /// </summary>
    public abstract class MainViewModelBase : PropertyChangedBase, IConnectionView, IClientConnectionInfoProvider,
        LocalStorage.IDatabaseListener, LocalStorage.ILicenseInfoListener, IStatusBar, IUpdatableClient, IMainMenuCommandsContainer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MainViewModelBase));

        protected readonly IViewModelContext _viewModelContext;
        protected readonly ContextWrapper _context;
        protected readonly ExceptionInvoker _exInvoker;
        protected readonly ConnectionListener _connectionListenerSingleton;
        protected readonly IConnectionListener _connectionListener;
        protected readonly IDialogService _dialogService;
        protected readonly IConnectionDialogService _connectionDialogService;
        protected readonly IApplicationSettingsProvider _settingsProvider;
        protected readonly IUpdatableApp _updatableApp;
        protected readonly IClientSettingsService _clientSettingsService;
        protected readonly IPilotStorageMounter _pilotStorageMounter;
        protected readonly IPilotStorage _pilotStorage;
        protected readonly IZipManager _zipManager;
        protected readonly IClientDialogsService _clientDialogsService;
        protected readonly IUnsavedChangesService _unsavedChangesService;
        protected readonly ClientFeatures _clientFeatures;
        protected readonly IFileConverter _fileConverter;
        protected readonly IConnectionSettingsStore _connectionSettingsStore;
        protected readonly IEventAggregator _events;
        protected readonly IMultiSelectManager _multiSelectManager;
        protected readonly ITrayController _trayController;
        /// <summary>
        /// The notification manager a subclass makes once its tab host stands; disposed on unload.
        /// </summary>
        protected INotificationsManager _notificationManager;

        private readonly IExtensionsObserver _extensions;
        private readonly ConnectionViewController _connectionViewController;
        private ClientConnectionState _clientConnectionState;
        private string _connectionStateText;
        private string _connectionErrorText;
        private string _serverUrlText;
        private string _licenseErrorText;
        private Exception _error;
        private string _lastPipeCommand;
        private Welletec.Pilot.Themes.ThemeNames _theme;
        private string _initializingText;
        private bool _isInitializing = true;
        private double _progress;
        private bool _isProgressVisible;
        private LicenseExternalData _licenseData;
        private bool _isUnloaded;

        /// <summary>
        /// The form the Pilot client uses: the services its tabs need come with the view model
        /// context.
        /// </summary>
        protected MainViewModelBase(
            IViewModelContext viewModelContext,
            ContextWrapper context,
            ExceptionInvoker exInvoker,
            ConnectionListener connectionListenerSingleton,
            IConnectionDialogService connectionDialogService,
            IApplicationSettingsProvider settingsProvider,
            IUpdatableApp updatableApp,
            IClientSettingsService clientSettingsService,
            IPilotStorageMounter pilotStorageMounter,
            IExtensionsObserver extensionsObserver,
            IZipManager zipManager,
            IClientDialogsService clientDialogsService,
            IUnsavedChangesService unsavedChangesService,
            ClientFeatures clientFeatures,
            IFileConverter fileConverter,
            IConnectionSettingsStore connectionSettingsStore)
            : this(viewModelContext.EventAggregator, context, exInvoker, connectionListenerSingleton, viewModelContext.ConnectionListener,
                  viewModelContext.DialogService, connectionDialogService, settingsProvider, updatableApp, clientSettingsService,
                  pilotStorageMounter, viewModelContext.PilotStorage, extensionsObserver, zipManager, viewModelContext,
                  clientDialogsService, unsavedChangesService, clientFeatures, fileConverter, connectionSettingsStore)
        {
        }

        /// <summary>
        /// The form the smaller clients use, with the services given one by one; the features are the
        /// ones the program's container registers from its licence type.
        /// </summary>
        protected MainViewModelBase(
            IEventAggregator events,
            ContextWrapper context,
            ExceptionInvoker exInvoker,
            ConnectionListener connectionListenerSingleton,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            IConnectionDialogService connectionDialogService,
            IApplicationSettingsProvider settingsProvider,
            IUpdatableApp updatableApp,
            IClientSettingsService clientSettingsService,
            IPilotStorageMounter pilotStorageMounter,
            IPilotStorage pilotStorage,
            IExtensionsObserver extensionsObserver,
            IZipManager zipManager,
            IViewModelContext viewModelContext,
            IClientDialogsService clientDialogsService)
            : this(events, context, exInvoker, connectionListenerSingleton, connectionListener, dialogService, connectionDialogService,
                  settingsProvider, updatableApp, clientSettingsService, pilotStorageMounter, pilotStorage, extensionsObserver, zipManager,
                  viewModelContext, clientDialogsService, null, viewModelContext.ViewModelFactory.Create<ClientFeatures>(), null, null)
        {
        }

        private MainViewModelBase(
            IEventAggregator events,
            ContextWrapper context,
            ExceptionInvoker exInvoker,
            ConnectionListener connectionListenerSingleton,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            IConnectionDialogService connectionDialogService,
            IApplicationSettingsProvider settingsProvider,
            IUpdatableApp updatableApp,
            IClientSettingsService clientSettingsService,
            IPilotStorageMounter pilotStorageMounter,
            IPilotStorage pilotStorage,
            IExtensionsObserver extensionsObserver,
            IZipManager zipManager,
            IViewModelContext viewModelContext,
            IClientDialogsService clientDialogsService,
            IUnsavedChangesService unsavedChangesService,
            ClientFeatures clientFeatures,
            IFileConverter fileConverter,
            IConnectionSettingsStore connectionSettingsStore)
        {
            _events = events;
            _context = context;
            _exInvoker = exInvoker;
            _connectionListenerSingleton = connectionListenerSingleton;
            _connectionListener = connectionListener;
            _dialogService = dialogService;
            _connectionDialogService = connectionDialogService;
            _settingsProvider = settingsProvider;
            _updatableApp = updatableApp;
            _clientSettingsService = clientSettingsService;
            _pilotStorageMounter = pilotStorageMounter;
            _pilotStorage = pilotStorage;
            _extensions = extensionsObserver;
            _zipManager = zipManager;
            _viewModelContext = viewModelContext;
            _clientDialogsService = clientDialogsService;
            _unsavedChangesService = unsavedChangesService;
            _clientFeatures = clientFeatures;
            _fileConverter = fileConverter;
            _connectionSettingsStore = connectionSettingsStore;

            _multiSelectManager = new MultiSelectManager(context, dialogService, exInvoker, zipManager, dialogService.UiThreadDispatcher);
            // Made before anything can report a state: the connection controller below and the
            // subclasses' constructors use it.
            _trayController = CreateTrayController(extensionsObserver);
            _connectionViewController = new ConnectionViewController(this, connectionListener, settingsProvider, context, _trayController);
            // The update panel reports the update's states to this view model and the tray.
            var updateListener = new ClientUpdateListener();
            ClientUpdatePanelViewModel = new ClientUpdatePanelViewModel(this, updatableApp, updateListener, new DefaultChunkSizeStrategy(), dialogService.UiThreadDispatcher);
            updateListener.ClientUpdateStateChanged += OnClientUpdateStateChanged;
            UserProfileViewModel = new UserProfileViewModel();
            ErrorViewModel = new ErrorViewModel(dialogService);
            AttentionViewModel = new AttentionViewModel(dialogService);

            ExitCommand = new DelegateCommand(Exit);
            ShowConnectionSettingsCommand = new DelegateCommand(RequestAuth);
            ShowAboutDialogCommand = new DelegateCommand(() => _dialogService.ShowAboutDialog(_licenseData, DialogShowMode.Dependent));
            ShowHelpCommand = new DelegateCommand(() => _dialogService.ShowHelp());
            ShowClientOptionsDialogCommand = new DelegateCommand(() => _dialogService.ShowClientOptionsDialog(_clientSettingsService, this));
            ShowOptionsDialogCommand = new DelegateCommand(() => _dialogService.ShowOptionsDialog(this));
            ShowCommonSettingsDialogCommand = new DelegateCommand(() => _dialogService.ShowCommonSettingsDialog(_context, _context.GetExtensionsService()), IsOnline);
            ShowExtensionsExplorerCommand = new DelegateCommand(() => _dialogService.ShowExtensionsExplorer());
            ShowCacheManagementCommand = new DelegateCommand(() => _dialogService.ShowCacheManagementDialog(), IsRepositoryReady);
            ShowDocumentTemplatesManagerCommand = new DelegateCommand(() => _dialogService.ShowDocumentTemplatesManager(), IsRepositoryReady);
            ShowNotificationsCommand = new DelegateCommand(() => _dialogService.ShowNotifications(_notificationManager, true), IsRepositoryReady);
            ShowChatsViewerCommand = new DelegateCommand(() => Navigate(NavigationTarget.NewChatsTab), IsRepositoryReady);
            ShowProjectsExplorerCommand = new DelegateCommand(() => _dialogService.ShowProjectsExplorer(new string[0]), IsRepositoryReady);
            OpenStorageCommand = new DelegateCommand(OpenStorage, () => _pilotStorage != null && _pilotStorage.IsMounted);
            ToggleStartAtBootCommand = new DelegateCommand(() => _clientSettingsService.IsAutoRun = !_clientSettingsService.IsAutoRun);
            ToggleShowNotificationsCommand = new DelegateCommand(() => _clientSettingsService.ShowNotifications = !_clientSettingsService.ShowNotifications);
            ShowUserProfileCommand = new DelegateCommand(ShowUserProfileDialog);

            CreateContext();
        }

        public event EventHandler ViewModelInitialized;
        public event EventHandler ViewModelUnloaded;

        public ICommand ExitCommand { get; }
        public ICommand ShowConnectionSettingsCommand { get; }
        public ICommand ShowAboutDialogCommand { get; }
        public ICommand ShowHelpCommand { get; }
        public ICommand ShowClientOptionsDialogCommand { get; }
        public ICommand ShowOptionsDialogCommand { get; }
        public ICommand ShowCommonSettingsDialogCommand { get; }
        public ICommand ShowExtensionsExplorerCommand { get; }
        public ICommand ShowDocumentTemplatesManagerCommand { get; }
        public ICommand ShowNotificationsCommand { get; }
        public ICommand ShowChatsViewerCommand { get; }
        public ICommand ShowProjectsExplorerCommand { get; }
        public ICommand OpenStorageCommand { get; }
        public ICommand ToggleStartAtBootCommand { get; }
        public ICommand ToggleShowNotificationsCommand { get; }
        public ICommand ShowUserProfileCommand { get; }

        public ICommand ShowCacheManagementCommand { get; }

        public ITrayProvider TrayProvider => _trayController;

        public IClientSettingsService SettingsService => _clientSettingsService;

        public UserProfileViewModel UserProfileViewModel { get; }

        /// <summary>
        /// The main window's error strip: it shows the licence error the connection reports.
        /// </summary>
        public ErrorViewModel ErrorViewModel { get; }

        public AttentionViewModel AttentionViewModel { get; }

        /// <summary>
        /// The update manager's client panel.
        /// </summary>
        public ClientUpdatePanelViewModel ClientUpdatePanelViewModel { get; protected set; }

        /// <summary>
        /// The mount point of the drive, empty while it is not mounted.
        /// </summary>
        public string StoragePath => _pilotStorage != null && _pilotStorage.IsMounted ? _pilotStorage.MountPoint : string.Empty;

        /// <summary>
        /// The signed-in person's display name and login, once the repository is ready.
        /// </summary>
        public string[] CurrentUserNameInfo
        {
            get
            {
                var repository = _context.GetRepository();
                if (repository == null || !repository.IsInitialized)
                    return null;
                var person = repository.CurrentPerson();
                return person == null ? null : new[] { person.DisplayName, person.Login };
            }
        }

        /// <summary>
        /// The colour theme chosen in the settings.
        /// </summary>
        public Welletec.Pilot.Themes.ThemeNames Theme
        {
            get => _theme;
            set
            {
                _theme = value;
                NotifyOfPropertyChange(nameof(Theme));
            }
        }

        /// <summary>
        /// What the start is doing (extensions, tabs) while IsInitializing; set by the subclass.
        /// </summary>
        public string InitializingText
        {
            get => _initializingText;
            set
            {
                _initializingText = value;
                NotifyOfPropertyChange(nameof(InitializingText));
            }
        }

        /// <summary>
        /// True until the subclass has restored the tabs.
        /// </summary>
        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                _isInitializing = value;
                NotifyOfPropertyChange(nameof(IsInitializing));
            }
        }

        /// <summary>
        /// The status bar's progress (0 to 1) of a file download, a save or print as image, which
        /// the tabs report through IStatusBar; shown while IsProgressVisible.
        /// </summary>
        public double Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                NotifyOfPropertyChange(nameof(Progress));
            }
        }

        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            private set
            {
                _isProgressVisible = value;
                NotifyOfPropertyChange(nameof(IsProgressVisible));
            }
        }

        public void OnSaveAsImageProgressChanged(object sender, Welletec.Pilot.XpsRender.PercentagesChangedEventArgs e)
        {
            Progress = e.Percentages / 100.0;
        }

        public void OnPrintAsImagePrepareProcessChanged(object sender, Welletec.Pilot.XpsRender.PercentagesChangedEventArgs e)
        {
            Progress = e.Percentages / 100.0;
        }

        public void OnFileLoadOperationProgress(object sender, LocalStorage.FileOperationProgressEventArgs e)
        {
            Progress = e.Total == 0 ? 0 : (double)e.Completed / e.Total;
        }

        public void SetFileDownloadProgressVisible(bool isVisible)
        {
            IsProgressVisible = isVisible;
            if (!isVisible)
                Progress = 0;
        }

        /// <summary>
        /// The last command a second instance sent over the pipe, shown in the window.
        /// </summary>
        public string LastPipeCommand
        {
            get => _lastPipeCommand;
            set
            {
                _lastPipeCommand = value;
                NotifyOfPropertyChange(nameof(LastPipeCommand));
            }
        }

        public ClientConnectionState ClientConnectionState
        {
            get => _clientConnectionState;
            set
            {
                _clientConnectionState = value;
                NotifyOfPropertyChange(nameof(ClientConnectionState));
            }
        }

        public string ConnectionStateText
        {
            get => _connectionStateText;
            set
            {
                _connectionStateText = value;
                NotifyOfPropertyChange(nameof(ConnectionStateText));
            }
        }

        public string ConnectionErrorText
        {
            get => _connectionErrorText;
            set
            {
                _connectionErrorText = value;
                NotifyOfPropertyChange(nameof(ConnectionErrorText));
            }
        }

        public string ServerUrlText
        {
            get => _serverUrlText;
            set
            {
                _serverUrlText = value;
                NotifyOfPropertyChange(nameof(ServerUrlText));
            }
        }

        public string LicenseErrorText
        {
            get => _licenseErrorText;
            set
            {
                _licenseErrorText = value;
                NotifyOfPropertyChange(nameof(LicenseErrorText));
                if (string.IsNullOrEmpty(value))
                    ErrorViewModel.Hide();
                else
                    ErrorViewModel.Show(value, null, Error);
            }
        }

        public Exception Error
        {
            get => _error;
            set
            {
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Opens the connection settings; when they are changed the context is built again with
        /// them.
        /// </summary>
        public void RequestAuth()
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                if (_isUnloaded)
                    return;
                if (_connectionDialogService.ChangeSettings(null, null, DialogShowMode.AttachedToMainWindow))
                    CreateContext();
            });
        }

        /// <summary>
        /// Asks the context to connect again after a break.
        /// </summary>
        public void RequestRestoreConnection()
        {
            _context.RestoreConnectionAsync();
        }

        public void ForceOfflineMode()
        {
            _context.BreakConnection();
        }

        /// <summary>
        /// The updater has taken the restart: the client exits as the exit command does.
        /// </summary>
        public void BeginShutdown()
        {
            _dialogService.OnUiThreadAsync(Exit);
        }

        /// <summary>
        /// While the server is being updated the client stays offline; afterwards it connects again.
        /// </summary>
        public void WaitForServerToUpdate(bool isWaiting)
        {
            if (isWaiting)
                ForceOfflineMode();
            else
                RequestRestoreConnection();
        }

        /// <summary>
        /// The connection broke: the window's connection panel shows the error.
        /// </summary>
        public void NotifyOffline(Exception error)
        {
            Error = error;
        }

        public void OnAccessDeniedException(string message)
        {
            _connectionViewController.SetUserAccessDenied(message);
        }

        /// <summary>
        /// The server's licence is damaged: logged and shown in the error strip (the controller sets
        /// the licence error text right after).
        /// </summary>
        public void CheatedLicense()
        {
            Logger.Error("The server's licence is not valid");
            ErrorViewModel.Show(Properties.Resources.LicenseCheated, null, Error);
        }

        /// <summary>
        /// Has the update panel compare the client's version with the connected server's.
        /// </summary>
        public void CheckClientIsUpToDate()
        {
            ClientUpdatePanelViewModel?.CheckClientIsUpToDate(_settingsProvider.Settings.ConnectionSettings, CancellationToken.None, true);
        }

        public void HideUpdatePanel()
        {
            ClientUpdatePanelViewModel?.DismissNotification();
        }

        void LocalStorage.IDatabaseListener.Updating()
        {
            _dialogService.OnUiThreadAsync(() => ClientConnectionState = ClientConnectionState.Connecting);
        }

        void LocalStorage.IDatabaseListener.Ready()
        {
        }

        void LocalStorage.IDatabaseListener.Error(Exception exception)
        {
            _exInvoker.HandleError(exception);
        }

        /// <summary>
        /// Keeps the licence information the server sends, for the about dialog, and hands it to the
        /// licence strips (the trial period's end).
        /// </summary>
        LicenseExternalData LocalStorage.ILicenseInfoListener.OnLicenseInfoReceived(LicenseExternalData licenseInfo)
        {
            _licenseData = licenseInfo;
            _dialogService.OnUiThreadAsync(() =>
            {
                ErrorViewModel.SetLicense(licenseInfo);
                AttentionViewModel.SetLicense(licenseInfo);
            });
            return licenseInfo;
        }

        protected abstract ITrayController CreateTrayController(IExtensionsObserver extensions);

        /// <summary>
        /// The repository is ready: the drive is mounted, the connection state is shown, and
        /// ViewModelInitialized raised.
        /// </summary>
        protected virtual void OnRepositoryInitialized()
        {
            // The drive shows the repository's files; its publish commands go through the ECM controller.
            _pilotStorageMounter?.Mount(_context, new DefaultChunkSizeStrategy(),
                new PilotStorage.EcmStorageController(_viewModelContext, _dialogService, _context, _pilotStorage, _fileConverter),
                _viewModelContext.ViewModelFactory.Create<IPilotStorageDialogService>());
            _connectionViewController.OnRepositoryInitialized();
            NotifyOfPropertyChange(nameof(CurrentUserNameInfo));
            NotifyOfPropertyChange(nameof(StoragePath));
            CommandManager.InvalidateRequerySuggested();
            ViewModelInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The signed-in person's position or organisation unit changed.
        /// </summary>
        protected virtual void NotifyOrgUnitChanged()
        {
            NotifyOfPropertyChange(nameof(CurrentUserNameInfo));
        }

        protected virtual void ShowUserProfileDialog()
        {
            _dialogService.ShowUserProfileWindow(UserProfileViewModel);
        }

        /// <summary>
        /// An update's state changed: the tray shows it.
        /// </summary>
        protected virtual void OnClientUpdateStateChanged(object sender, ClientUpdateStateEventArgs e)
        {
            switch (e.State)
            {
                case ClientUpdateState.ServerUpdateRequired:
                    _trayController.SetUpdateRequired();
                    break;
                case ClientUpdateState.DownloadStarted:
                    _trayController.SetUpdateDownloadStarted();
                    break;
                case ClientUpdateState.DownloadFinished:
                    _trayController.SetUpdateDownloadFinished();
                    break;
            }
        }

        /// <summary>
        /// Closes the windows, the drive and the context; the subclasses add their own parts.
        /// </summary>
        protected virtual void UnloadViewModel()
        {
            _dialogService.CloseAllStandaloneWindows();
            (_notificationManager as IDisposable)?.Dispose();
            _context.Dispose();
        }

        /// <summary>
        /// Builds the client context from the connection settings; with no valid settings the
        /// window shows so and the connection dialog is asked for.
        /// </summary>
        protected void CreateContext()
        {
            _connectionViewController.CreateContext();
            var connectionSettings = _settingsProvider.Settings.ConnectionSettings;
            if (connectionSettings == null || !connectionSettings.IsValid())
            {
                RequestAuth();
                return;
            }

            var dispatcher = _dialogService.UiThreadDispatcher;
            _context.BuildContext(
                ConnectionCredentials.GetConnectionCredentials(connectionSettings),
                _exInvoker,
                _connectionListenerSingleton,
                dispatcher,
                this,
                this,
                _trayController,
                _clientFeatures,
                _events,
                _extensions,
                _dialogService,
                _clientSettingsService.GetCurrentCachePath(),
                () => dispatcher.BeginInvoke(() =>
                {
                    if (!_isUnloaded)
                        OnRepositoryInitialized();
                }),
                new DefaultChunkSizeStrategy(),
                _connectionSettingsStore,
                _viewModelContext.ViewModelFactory.Create<LocalStorage.ILocalCacheCleaner>(),
                _clientSettingsService.CompressTraffic);
        }

        private void Exit()
        {
            if (_isUnloaded)
                return;
            // With unsaved changes in open tabs the user is asked first.
            if (_unsavedChangesService != null && _unsavedChangesService.HasUnsavedChanges()
                && _dialogService.ShowActionConfirmationDialog(Properties.Resources.SavingChangesDialogCaption, Properties.Resources.CloseInfoText) != true)
                return;
            _isUnloaded = true;
            UnloadViewModel();
            ViewModelUnloaded?.Invoke(this, EventArgs.Empty);
        }

        private bool IsOnline()
        {
            return ClientConnectionState == ClientConnectionState.Online;
        }

        private bool IsRepositoryReady()
        {
            var repository = _context.GetRepository();
            return repository != null && repository.IsInitialized;
        }

        private void Navigate(NavigationTarget target)
        {
            _context.GetNavigationProvider().ShowObject(target, true);
        }

        private void OpenStorage()
        {
            Process.Start(new ProcessStartInfo(_pilotStorage.MountPoint) { UseShellExecute = true });
        }
    }
}
