/*
 * Base WPF application for the desktop client, where subclasses supply the container, settings,
 * main view and view model through virtual hooks that return null here. The constructor registers
 * exception logging, builds the container, restores settings and claims a per-user IPC server
 * name. If that name is already taken, it forwards the command-line switches to the running
 * instance over a named pipe and shuts down. Otherwise it starts the shell pipe servers, and
 * OnStartup applies any pending update, builds and shows the window and navigates to a URI passed
 * on the command line. Dispatcher shutdown saves settings and disposes the servers, the storage
 * and finally the container.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Client.AutoImport.DocumentTrackers;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Themes.SharedResources;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.Pfm;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using log4net;
using Unity;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.IPC;
using Welletec.Pilot.VisualElements.Tools;
using System.Globalization;
using Welletec.Pilot.Transport;
using ShellClient = Welletec.Pilot.Client.PilotStorage.ShellClient;
using ApplicationCultureInfo = Welletec.Pilot.Common.ApplicationCultureInfo;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The constructor calls the virtual hooks (BuildContainer, InitApplicationSettings), so a
    /// subclass override runs before the subclass constructor body and must not rely on state set
    /// there.
    /// </summary>
    public abstract class ClientApp : Application, IUpdatableApp, IApplicationSettingsProvider, IUserNameProvider, IBalloonNotificationService, ISupportExit, Welletec.Pilot.Common.Connection.IAuthorisationRequest
    {
        /// <summary>
        /// Switches are matched by exact, case-sensitive equality against whole arguments through
        /// Contains on the argument array.
        /// </summary>
        private const string QUIT_COMMAND_ARGS = "-quit";
        private const string SHOW_PROJECTS_EXPLORER_ARGS = "-projectExplorer";
        private const string SHOW_ALL_PRINTERS_COMMAND_ARGS = "-allprinters";
        public abstract string GetTag();
        public abstract string GetProductName();

        private const string INSTANT_CHECK_CACHE_SIZE_COMMAND_ARGS = "-checkCacheSize";
        private const string FORCE_GC = "-forceGC";

        private static readonly ILog Logger;

        /// <summary>
        /// Filled by SetApplicationSettings from the InitApplicationSettings hook and then restored
        /// from the serializer; Settings exposes this same instance.
        /// </summary>
        protected IApplicationSettings _applicationSettings;
        /// <summary>
        /// Set once from BuildContainer in the constructor and disposed last in
        /// DispatcherShutdownStarted, after the services resolved from it.
        /// </summary>
        protected readonly Unity.IUnityContainer _container;
        /// <summary>
        /// Both shell servers stay null when the shell extensions version check fails or when this
        /// process is not the first instance; the shutdown code checks for null before disposing.
        /// </summary>
        private ShellServer _shellInfoServer;
        private ShellServer _shellCommandsServer;

        private readonly ClientExceptionHandler _clientExceptionHandler;
        /// <summary>
        /// Null when another process already holds the IPC server name for this Windows user.
        /// </summary>
        private IpcServer _ipcServer;
        /// <summary>
        /// Set by ShutdownProcess; OnStartup returns at once when it is set, so a process that is
        /// shutting down never builds a window.
        /// </summary>
        private bool _closing;

        protected MainViewModelBase _viewModel;
        protected IClientMainView _view;

        static ClientApp()
        {
            Logger = LogManager.GetLogger(typeof(ClientApp));
            Logger.Info(LocalEnvironment.GetInfo());
            // Overriding ShowDuration on DependencyObject with Int32.MaxValue milliseconds keeps
            // tooltips open for as long as the pointer stays on the element.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
        }

        protected ClientApp()
        {
            // Dispatcher and exception handlers are attached before anything else runs in the
            // constructor.
            InitializeEvents();
            _container = BuildContainer();
            DialogService = _container.Resolve<IDialogService>();
            var contextWrapper = _container.Resolve<IContextWrapper>();
            // The handler shows errors through the dialog service, and its RequestAuth event is
            // forwarded to the view model once that exists.
            _clientExceptionHandler = new ClientExceptionHandler(DialogService, contextWrapper);
            _clientExceptionHandler.RequestAuth += ClientExceptionHandlerOnRequestAuth;

            // Must come after BuildContainer, because GetLocalCachePath resolves
            // IClientSettingsService from the container.
            SetSettingsSerializer();

            SetApplicationSettings();
            // Runs after SetApplicationSettings because the monitor is given the Settings
            // instance.
            CreatePrintersMonitor();

            // Shell servers start only in the first instance; when SetIpcServer returns false it
            // has already called ShutdownProcess.
            if (SetIpcServer())
                RunShellServers();

            // The class handler sees access-key presses for every UIElement; see
            // OnAccessKeyPressed.
            EventManager.RegisterClassHandler(typeof(UIElement), AccessKeyManager.AccessKeyPressedEvent, new AccessKeyPressedEventHandler(OnAccessKeyPressed));
        }

        private void CreatePrintersMonitor()
        {
            // With the default feature set, no printer monitor is created.
            if (_container.Resolve<ClientFeatures>().Equals(ClientFeatures.Default))
                return;

            _container.Resolve<PilotPrinterDocumentTracker>()
                .CreatePrintersMonitor(_container.Resolve<IExclusiveAccessController>(), Settings);
        }

        public IApplicationSettings Settings => _applicationSettings;
        public IDialogService DialogService { get; }

        /// <summary>
        /// The server is cut to 40 characters and the user name to 30 by LimitCharacters, joined by
        /// a hyphen, and characters invalid in file names are removed from the whole string, so the
        /// result is at most 71 characters.
        /// </summary>
        public string UserName => (
            $"{Settings.ConnectionSettings.Server.LimitCharacters(40)}-{Settings.ConnectionSettings.UserName.LimitCharacters(30).TrimQuotes()}")
            .RemoveInvalidFileNameCharacters();

        public virtual string ProductName => null;
        public virtual string DriveLabel => null;

        /// <summary>
        /// Saves here only when the password is to be kept; DispatcherShutdownStarted saves
        /// settings on every exit in any case.
        /// </summary>
        public void SaveSettings()
        {
            if (Settings.ConnectionSettings.NeedSavePassword)
                SettingsSerializer.Current.Save(Settings);
        }

        public string GetLocalUpdatePath()
        {
            return SpecialDirectoryProvider.GetLocalUpdateDirectory(GetLocalCachePath());
        }

        /// <summary>
        /// Uses the path from IClientSettingsService when the container resolves one, otherwise the
        /// default cache directory.
        /// </summary>
        private string GetLocalCachePath()
        {
            var localCacheRoot = SpecialDirectoryProvider.DefaultLocalCacheDirectory;
            var clientSettingsService = _container.Resolve<IClientSettingsService>();
            if (clientSettingsService != null)
            {
                localCacheRoot = clientSettingsService.GetCurrentCachePath();
            }

            return localCacheRoot;
        }

        /// <summary>
        /// The program's own executable (the updater restarts it), not the entry assembly's .dll.
        /// </summary>
        public string GetApplicationPath()
        {
            return Environment.ProcessPath;
        }

        public string GetPlatform()
        {
            // Reports the bitness of this process, not of the operating system, so a 32-bit build
            // on 64-bit Windows gives "x86".
            return Environment.Is64BitProcess ? "x64" : "x86";
        }

        /// <summary>
        /// The exit command is queued on the dispatcher at Normal priority, so callers on other
        /// threads do not run it directly; before a view model exists the call does nothing.
        /// </summary>
        public void RequestExit()
        {
            if (_viewModel != null)
                Dispatcher.RunAsync(() => _viewModel.ExitCommand.Execute(null), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Hook for subclasses; the null returned here would leave the constructor without a
        /// container to resolve from.
        /// </summary>
        protected virtual Unity.IUnityContainer BuildContainer()
        {
            return null;
        }

        protected virtual IApplicationSettings InitApplicationSettings()
        {
            return null;
        }

        protected virtual string GetDefaultAutoimportDirectory()
        {
            return null;
        }

        /// <summary>
        /// Startup order is pending update first, then virtual drive cleanup, switches, view, view
        /// model, and finally the window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Set when the constructor found another running instance, which has already asked the
            // application to shut down.
            if (_closing)
                return;

            // A failed update check does not stop startup; the error is kept and shown once the
            // window has rendered.
            PilotUpdateException onStartUpdateException = null;
            try
            {
                var onStartUpdate = new OnStartUpdate();
                var packageDirectory = onStartUpdate.GetUpdatePackage(this);
                if (packageDirectory != null)
                {
                    // When an update package is found, the client updates and restarts, and this
                    // process exits without asking another instance to activate.
                    onStartUpdate.UpdateAndRestart(packageDirectory, this);
                    ShutdownProcess(false);
                    return;
                }
            }
            catch (Exception updateException)
            {
                onStartUpdateException = new PilotUpdateException(
                    Welletec.Pilot.Client.Properties.Resources.PilotUpdaterNotInstalledOrStopped, updateException);
            }

            base.OnStartup(e);
            // Drives mounted under the virtual drive label are removed before the new session
            // builds its view.
            SubstCmd.UnmountAll(VirtualDriveLabel.Value);

            // Runs the cache-size task immediately only when -checkCacheSize was passed.
            ClearCacheTaskSheduler.InstantRun = e.Args.Contains(INSTANT_CHECK_CACHE_SIZE_COMMAND_ARGS);
            
            // The argument after "-version" is parsed as a Version and saved, e.g. "-version
            // 2.5.1" saves 2.5.1; only ArgumentException, which Version raises for a single
            // component such as "5", is rethrown with the extra message.
            if (e.Args.Contains("-version"))
            {
                try
                {
                    var index = e.Args.IndexOf("-version") + 1;
                    ClientVersionExtension.SaveFakeVersion(new Version(e.Args[index]));
                }
                catch (ArgumentException ex)
                {
                    throw new Exception(ex.Message + "wrong format of fake string version argument");
                }
            }

            // The view is built before the view model and receives it as its DataContext.
            _view = BuildMainView();
            _viewModel = BuildMainViewModel();
            // Unloading the view model ends the process without activating another instance.
            _viewModel.ViewModelUnloaded += (s, a) => ShutdownProcess(false);
            // When the view model is initialized, the settings serializer is recreated so that it
            // uses the cache path current at that point.
            _viewModel.ViewModelInitialized += OnViewModelInitialized;

            ((FrameworkElement)_view.Self).DataContext = _viewModel;

            // The saved update error is shown on ContentRendered, after the window's content has
            // appeared.
            _view.Self.ContentRendered += (sender, args) =>
                {
                    if (onStartUpdateException != null)
                        ShowException(onStartUpdateException);
                };

            ShowWindowStartupParams(e, _view);
        }

        protected virtual MainViewModelBase BuildMainViewModel()
        {
            return null;
        }

        protected virtual IClientMainView BuildMainView()
        {
            return null;
        }

        /// <summary>
        /// Restore runs before the color, key and stamp schemes are initialized, so those read the
        /// saved values rather than the defaults.
        /// </summary>
        protected virtual void SetApplicationSettings()
        {
            _applicationSettings = InitApplicationSettings();
            SettingsSerializer.Current.Restore(Settings);

            ColorScheme.Initialize(AccentColor.Value, Settings.Theme);
            KeyGestureScheme.Initialize(Settings.KeySchemeForSendMessage);
            DisplayStampsSetting.Initialize(Settings.DisplayStampsByDefault);

            Logger.Info($"System language - {System.Globalization.CultureInfo.CurrentCulture.ToString()}");

            // An explicit Language setting wins; otherwise a culture is picked from the supported
            // ones based on the system.
            var appCulture = _applicationSettings.Language != null ? new CultureInfo(_applicationSettings.Language) : ApplicationCultureInfo.GetCurrentCultureFromSupported();

            if (_applicationSettings.Language != null)
                Logger.Info($"Language by settings - {appCulture.ToString()}");
            else
                Logger.Info($"Language by system language - {appCulture.ToString()}");

            // Only the UI culture of the current thread changes, so resource lookups follow
            // appCulture while CurrentCulture stays at the system value.
            Thread.CurrentThread.CurrentUICulture = appCulture;

            // The default WPF Language of every FrameworkElement is taken from CurrentCulture, not
            // the UI culture chosen above, so element formatting follows the system culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                        System.Windows.Markup.XmlLanguage.GetLanguage(
                                CultureInfo.CurrentCulture.IetfLanguageTag
                                )
                            )
                        );
        }

        /// <summary>
        /// Access keys with no explicit scope or target fire only when Alt is held or focus is
        /// inside a Menu or ContextMenu. For example, pressing S alone does not click a "_Save"
        /// button, but Alt+S does.
        /// </summary>
        private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            if (!e.Handled && e.Scope == null && e.Target == null)
            {
                var focusedElement = sender as FrameworkElement;
                if (focusedElement?.FindParent(parent => parent is ContextMenu || parent is Menu) == null )
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                    {
                        // Clearing the target and marking the event handled stops the mnemonic
                        // from reaching any element.
                        e.Target = null;
                        e.Handled = true;
                    }
                }
            }
        }

        private void OnViewModelInitialized(object sender, EventArgs eventArgs)
        {
            SetSettingsSerializer();
        }

        /// <summary>
        /// The IPC name combines the product name with the current Windows account, so each user on
        /// a machine gets a separate single-instance slot.
        /// </summary>
        private string GetActualIcpServerName()
        {
            var userName = WindowsIdentity.GetCurrent().Name;
            return $"{SpecialDirectoryProvider.ProductName}.{userName.RemoveInvalidFileNameCharacters()}";
        }

        /// <summary>
        /// Returns true when this process now owns the IPC server. If the name is taken, the
        /// switches are sent to the running instance and the process shuts down, with false
        /// returned.
        /// </summary>
        private bool SetIpcServer()
        {
            try
            {
                var serverName = GetActualIcpServerName();
                _ipcServer = new IpcServer(serverName);
                _ipcServer.CommandReceived += OnIpcCommandReceived;
                return true;
            }
            catch (IpcServerWithSameIdIsRunningException)
            {
                // Stays true only when no switch below matched, so a plain second launch just asks
                // the running instance to show its window.
                bool isMainWindowActivationRequired = true;
                try
                {
                    // Requests go to the running instance's command pipe, whose address is built
                    // from ProductName.
                    var pipeName = ShellClientConstants.BuildServerAddress("PilotCommandPipe", ProductName);
                    var args = Environment.GetCommandLineArgs();
                    // Each matching switch sends its own request, so several switches in one
                    // launch produce several commands.
                    if (RecycleBinLink.IsRecycleBinRequestArgs(args))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.ShowRecycleBin },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }

                    if (args.Contains(SHOW_PROJECTS_EXPLORER_ARGS))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.ShowProjectsExplorer },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }
                    // The URL-like and custom URI forms exclude each other through else-if; both
                    // read the URI from args[1], the first argument after the executable path.
                    if (CustomPilotUriHandler.IsUrlLikeUriCommand(args))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.ShowDocument, ExtraArgs = CustomPilotUriHandler.GetParamFromUrlLikeUri(args[1]) },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }
                    else if (CustomPilotUriHandler.IsCustomUriCommand(args))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.ShowDocument, ExtraArgs = CustomPilotUriHandler.GetParamFromUri(args[1]) },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }

                    // The HTTP form is tested independently of the two checks above.
                    if (CustomPilotUriHandler.IsHttpUriCommand(args))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.ShowDocument, ExtraArgs = CustomPilotUriHandler.GetParamFromHttpUri(args[1]) },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }

                    if (args.Contains(QUIT_COMMAND_ARGS))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.QuitClient },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }

                    if (args.Contains(SHOW_ALL_PRINTERS_COMMAND_ARGS))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                                new CommandInvokeData { CommandId = CommandIds.ShowAllPrinters },
                                pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }
                    if (args.Contains(FORCE_GC))
                    {
                        ShellClient.Request<CommandInvokeData, CommandInvokeResult>(
                            new CommandInvokeData { CommandId = CommandIds.GcCollect },
                            pipeName
                        );

                        isMainWindowActivationRequired = false;
                    }
                }
                finally
                {
                    // Runs even when a pipe request throws, so the second process always exits.
                    ShutdownProcess(isMainWindowActivationRequired);
                }
                return false;
            }
        }

        private void InitializeEvents()
        {
            Dispatcher.ShutdownStarted += DispatcherShutdownStarted;
            // Each logging handler swallows IOException so that a log write failure does not raise
            // a new exception inside the exception handler.
            Current.DispatcherUnhandledException += (sender, e) =>
                {
                    try
                    {
                        Logger.Error(e.ToString(), e.Exception);
                    }
                    catch (IOException)
                    { }
                };
            Dispatcher.UnhandledException += (sender, e) =>
                {
                    try
                    {
                        Logger.Error(e.ToString(), e.Exception);
                    }
                    catch (IOException)
                    { }
                };
            // Subscribed after the logging handler, so the error is logged before ShowException
            // marks it handled.
            Dispatcher.UnhandledException += ShowException;

            // Attached to this application's dispatcher during construction.
            DisableStylusSupportOnShutdownBehavior.Attach(Dispatcher);
        }

        /// <summary>
        /// Called when another launch for the same user sends a command to this process's IPC
        /// server; ActivateApplication is the only command it handles.
        /// </summary>
        private void OnIpcCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            if (e.Command.Id == IpcCommands.ActivateApplication)
            {
                // The IPC event can be raised off the UI thread, so window work is posted to the
                // dispatcher, and it does nothing before the view model exists.
                Dispatcher.RunAsync(() =>
                    {
                        if (_viewModel == null)
                            return;

                        var showCommand = _viewModel.TrayProvider.DefaultCommand;
                        if (showCommand.CanExecute(null))
                        {
                            // Clears IsPreviosActive on the main window before the tray's default
                            // command runs.
                            MainWindow.SetValue(PureWindow.IsPreviosActiveProperty, false);
                            showCommand.Execute(null);
                        }
                    }, DispatcherPriority.Normal);
                return;
            }
            // Any other command id is reported through the client exception handler as
            // NotSupportedException.
            ShowException(new NotSupportedException());
        }

        /// <summary>
        /// Sets _closing, optionally asks the instance holding the IPC name to show its window, and
        /// always calls Shutdown even if that request throws.
        /// </summary>
        private void ShutdownProcess(bool isMainWindowActivationRequired)
        {
            Logger.Info("Shutting down, activation required: " + isMainWindowActivationRequired);
            try
            {
                _closing = true;
                if (isMainWindowActivationRequired)
                {
                    // The client connects to the same per-user name that the running instance's
                    // IpcServer listens on, which reaches its OnIpcCommandReceived.
                    using (var localClient = new IpcClient(GetActualIcpServerName()))
                    {
                        localClient.SendCommand(new InterprocessCommand(IpcCommands.ActivateApplication));
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged at Info level only, so the shutdown is never interrupted.
                Logger.Info("An exception during shutting down: " + e);
            }
            finally
            {
                Logger.Info("Shutting down, last breath.");
                Current.Shutdown();
            }
        }

        private void DispatcherShutdownStarted(object sender, EventArgs e)
        {
            // When the password is not to be kept, the plain password is nulled and the
            // SafePassword array zeroed in place before the save, so neither is written.
            if (!_applicationSettings.ConnectionSettings.NeedSavePassword)
            {
                _applicationSettings.ConnectionSettings.Password = null;
                Array.Clear(Settings.ConnectionSettings.SafePassword, 0, Settings.ConnectionSettings.SafePassword.Length);
            }
            SettingsSerializer.Current.Save(_applicationSettings);
            // Storage is disposed before the pipe servers that use it, and the container is
            // disposed last because storage was resolved from it.
            var storage = _container.Resolve<IPilotStorage>();
            if (storage != null)
                storage.Dispose();
            if (_ipcServer != null)
                _ipcServer.Dispose();
            if (_shellInfoServer != null)
                _shellInfoServer.Dispose();
            if (_shellCommandsServer != null)
                _shellCommandsServer.Dispose();
            if (_container != null)
                _container.Dispose();
        }

        /// <summary>
        /// Runs in the first instance, since a second launch has already been forwarded through
        /// SetIpcServer.
        /// </summary>
        private void ShowWindowStartupParams(StartupEventArgs e, IClientMainView view)
        {
            // In the first instance, -quit ends the process before any window is shown.
            if (e.Args.Contains(QUIT_COMMAND_ARGS))
            {
                this.ShutdownProcess(false);
                return;
            }

            // A normal start shows the splash screen with auto-close, then the window. With -tray
            // the window is shown and then hidden, so it is created but stays in the tray.
            if (!e.Args.Contains("-tray"))
            {
                var splashScreen = new SplashScreen(AppearenceManager.GetSplashPath());
                splashScreen.Show(true);
                view.Self.Show();
            }
            else
            {
                view.Self.Show();
                view.HideWindow();
            }

            // Virtual printers are listed only when -allprinters was passed.
            PrinterOptions.IsShowVirtualPrinters = e.Args.Contains(SHOW_ALL_PRINTERS_COMMAND_ARGS);

            // Environment.GetCommandLineArgs includes the executable path at index 0, which is why
            // the URI is read from urlArgs[1] and not from e.Args.
            var urlArgs = Environment.GetCommandLineArgs();
            if (CustomPilotUriHandler.IsUrlLikeUriCommand(urlArgs))
            {
                var target = PilotUriStringToNewNavigationTarget(urlArgs[1]);
                var contextWrapper = _container.Resolve<IContextWrapper>();
                // If the URI gives no target or no context wrapper resolves, the window stays open
                // with nothing navigated.
                if (target == null || contextWrapper == null)
                    return;

                contextWrapper.GetNavigationProvider().ShowObject(target);
            }
            else if (CustomPilotUriHandler.IsCustomUriCommand(urlArgs))
            {
                var target = PilotUriStringToNavigationTarget(urlArgs[1]);
                var contextWrapper = _container.Resolve<IContextWrapper>();
                if (target == null || contextWrapper == null)
                    return;

                contextWrapper.GetNavigationProvider().ShowObject(target);
            }
            else if (CustomPilotUriHandler.IsHttpUriCommand(urlArgs))
            {
                var target = HttpStringToNavigationTarget(urlArgs[1]);
                var contextWrapper = _container.Resolve<IContextWrapper>();
                if (target == null || contextWrapper == null)
                    return;
                contextWrapper.GetNavigationProvider().ShowObject(target);
            }
        }

        /// <summary>
        /// Tests the expression's text against the same three URI forms as the command line, in the
        /// same order, and returns null when none matches.
        /// </summary>
        public static NavigationTarget SearchExpressionToNavigationTarget(ISearchExpression searchExpression)
        {
            var urlString = searchExpression.ToString();
            // The array-based checks are given a one-element array holding the whole string.
            if (CustomPilotUriHandler.IsUrlLikeUriCommand(new[] { urlString }))
                return PilotUriStringToNewNavigationTarget(urlString);
            else if (CustomPilotUriHandler.IsCustomUriCommand(new[] { urlString }))
                return PilotUriStringToNavigationTarget(urlString);
            else if (CustomPilotUriHandler.IsHttpUriCommand(urlString))
                return HttpStringToNavigationTarget(urlString);
            return null;
        }

        public static NavigationTarget PilotUriStringToNavigationTarget(string pilotUriString)
        {
            // The URI string is split into arguments first, then turned into a target by the
            // handler.
            return CustomPilotUriHandler.GetNavigationTargetFromUri(CustomPilotUriHandler.GetPilotUriArgs(pilotUriString));
        }

        /// <summary>
        /// Ищем пустую строк для /new и заменяем на NewDocumentsExplorer
        /// </summary>
        public static NavigationTarget PilotUriStringToNewNavigationTarget(string pilotUriString)
        {
            // Uses the same key/value parser as HttpStringToNavigationTarget, so the two methods
            // give the same target for the same string.
            var keyValue = CustomPilotUriHandler.GetHttpUriKeyValue(pilotUriString);

            if (!keyValue.Any())
            {
                return NavigationTarget.NewDocumentsExplorer;
            }

            // A non-empty parse result becomes a target built from all the key/value pairs.
            var targetNew = new NavigationTarget(keyValue);

            return targetNew;
        }

        public static NavigationTarget HttpStringToNavigationTarget(string httpUriString)
        {
            var keyValues = CustomPilotUriHandler.GetHttpUriKeyValue(httpUriString);

            // An HTTP URI with no key/value pairs opens the new-documents explorer, as the /new
            // form does.
            if (!keyValues.Any())
            {
                return NavigationTarget.NewDocumentsExplorer;
            }

            return new NavigationTarget(keyValues);
        }

        /// <summary>
        /// Marking the exception handled keeps the dispatcher and the application running after the
        /// error is shown.
        /// </summary>
        private void ShowException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowException(e.Exception);
            e.Handled = true;
        }

        private void ShowException(Exception e)
        {
            // Logged before processing, so the error is recorded even if the handler's dialog
            // fails.
            Logger.Error("Необработанное исключение", e);
            // The handler may raise RequestAuth, which leads to the view model's RequestAuth
            // through ClientExceptionHandlerOnRequestAuth.
            _clientExceptionHandler.Process(e);
        }

        void IBalloonNotificationService.ShowBaloon(string title, string message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon icon)
        {
            // The balloon is queued on the dispatcher, so services can call it from any thread; it
            // uses _view, which is set in OnStartup.
            Dispatcher.RunAsync(() =>
                {
                    _view.ShowBalloonTip(title, message, icon);
                }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Starts both pilot shell server.
        /// </summary>
        private void RunShellServers()
        {
            string client, se;

            // On a version mismatch only an error dialog is queued, and neither pipe server is
            // started.
            if (!CheckShellExtensionsVersion(out client, out se))
            {
                var dialogService = _container.Resolve<IDialogService>();
                string message = string.Format(Welletec.Pilot.Client.Properties.Resources.ShellExtensionsInvalidVersionMessageFormat, client, se);
                string solution = string.Format(Welletec.Pilot.Client.Properties.Resources.ShellExtensionsInvalidVersionSolutionMessage, client);

                // Shown asynchronously because this runs inside the constructor, before the main
                // window exists.
                Dispatcher.RunAsync(() => dialogService.ShowError(message: message, processName: Welletec.Pilot.Client.Properties.Resources.ShellExtensionsInvalidVersionProcessName, additionalContent: solution), DispatcherPriority.Normal);
                    
            }
            else
            {
                var storage = _container.Resolve<IPilotStorage>();
                // The info pipe serves shell icon data from storage, and its address is built from
                // storage.ClientName.
                _shellInfoServer = new ShellServer(new ShellIconStrategy(storage),
                    ShellClientConstants.BuildServerAddress("PilotInfoPipe", storage.ClientName));

                // Shell commands are marshalled to the application dispatcher; the
                // DependencyOverride injects this dispatcher into the resolved commands
                // controller.
                var dispatcher = new ContextDispatcher(((DispatcherObject)Current).Dispatcher);
                var commandsController = _container.Resolve<ICommandsController>(new Unity.Resolution.DependencyOverride<IContextThreadDispatcher>(dispatcher));
                // The attach commands the shell asks for by their fixed ids (the older drive's controller made them).
                commandsController.RegisterCommand(new Welletec.Pilot.Client.PilotStorage.Commands.AttachToTaskCommand(storage, _container.Resolve<IContextWrapper>()));
                commandsController.RegisterCommand(new Welletec.Pilot.Client.PilotStorage.Commands.Commands.AttachToReviewTaskCommand(storage, _container.Resolve<IContextWrapper>()));
                // Commands received on the command pipe run through the controller that holds the
                // two attach commands registered above.
                _shellCommandsServer = new ShellServer(new ShellCommandsStrategy(commandsController, dispatcher, storage),
                    ShellClientConstants.BuildServerAddress("PilotCommandPipe", storage.ClientName));
            }
        }

        /// <summary>
        /// Returns true when the DLL's product version cannot be read, for example when the file is
        /// missing; otherwise the result is an exact string comparison with the fixed client
        /// version.
        /// </summary>
        private bool CheckShellExtensionsVersion(out string clientVersion, out string shellExtensionsVersion)
        {
            clientVersion = "20170614";
            shellExtensionsVersion = GetProductVersion(Path.Combine(SpecialDirectoryProvider.ShellExtensionsFolder, "PilotShellExtensions.dll"));
            if (shellExtensionsVersion == null)
                return true;

            if (clientVersion.StartsWith("1."))
                return true;

            if (clientVersion == "0.0.0.0")
                return true;

            return clientVersion == shellExtensionsVersion;
        }

        private string GetProductVersion(string filePath)
        {
            try
            {
                // Any exception, such as FileNotFoundException for a missing DLL, gives null,
                // which the caller treats as no version to compare.
                return FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Called from the constructor and again when the view model is initialized, each time with
        /// a new store factory bound to the cache path current at that moment.
        /// </summary>
        private void SetSettingsSerializer()
        {
            var localCachePath = GetLocalCachePath();
            LayoutSerializer.
                SetApplicationSettingsSerializer(new SettingsSerializer(new SettingsStoreFactory(this, localCachePath), new ClientKnownTypeProvider(),
                    SpecialDirectoryProvider.ProductName));
        }

        /// <summary>
        /// Authorization requests from the exception handler are ignored until the view model
        /// exists.
        /// </summary>
        private void ClientExceptionHandlerOnRequestAuth(object sender, EventArgs e)
        {
            _viewModel?.RequestAuth();
        }

        /// <summary>
        /// Public entry for the authorization request interface; like the handler path, it does
        /// nothing before OnStartup has built the view model.
        /// </summary>
        public void RequestAuth()
        {
            _viewModel?.RequestAuth();
        }
    }
}
