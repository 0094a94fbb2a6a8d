/*
 * Main window view model for the Pilot client. The constructor builds the tab host and hands it to
 * the navigator, the unsaved-changes service, the document merger and a new notification manager,
 * then listens for extension menu changes. When the repository is ready, OnRepositoryInitialized
 * loads extensions, templates, reports and the calendar. The extension observer's Initialized
 * event then finishes startup on the dispatcher: it reconnects and initialises tabs and clears
 * IsInitializing. Reconnect events restart both document trackers, and unloading disposes the tab
 * host and unloads the observers on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.AutoImport.DocumentTrackers;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentTemplates;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Reports.ReportsObserver;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.Services.XpsMergerService;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Signatures;
using Microsoft.Practices.Prism.Commands;
using Unity;
using IClientSettingsService = Welletec.Pilot.Client.IClientSettingsService;
using ReconnectEventArgs = Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common.ReconnectEventArgs;

namespace Welletec.Pilot.Pilot
{
	/// <summary>
	/// Receives ReconnectEventArgs through the event aggregator and, as a listener, gets both kinds
	/// of extension menu collections whenever they change.
	/// </summary>
	class MainViewModel : MainViewModelBase,
        IHandle<ReconnectEventArgs>,
        IListener<IMainMenu>,
        IListener<Welletec.Pilot.SDK.Menu.IMenu<MainViewContext>>
	{
		private readonly IUserFolderDocumentTracker _userFolderDocumentTracker;
		private readonly PilotPrinterDocumentTracker _pilotPrinterDocumentTracker;
		private readonly IExtensionsObserver _extensionsObserver;
        private readonly IDocumentMergerService _documentMergerService;
        private readonly IExtensionCommandsService _extensionCommandsService;
        private readonly ICommandsController _commandsController;
        private readonly ICalendarObserver _calendarObserver;
        private readonly ITaskTemplatesObserver _taskTemplatesObserver;
        private readonly IDocumentTemplatesObserver _documentTemplatesObserver;
        private readonly IReportsObserver _reportsObserver;
        private readonly ILongProcessDialogManager _longProcessDialogManager;
        private readonly IPathInfoProvider _pathInfoProvider;
        /// <summary>
        /// Backing field of TabHostModel; it stays null until the constructor assigns the property,
        /// which is why UnloadViewModel uses a null-conditional call on it.
        /// </summary>
        private TabHostViewModel _tabHostViewModel;
		
        /// <summary>
        /// Dependencies come from the Unity container (PilotApp resolves this type). Step order
        /// matters: TabHostModel is created before it is passed to the navigator, the
        /// unsaved-changes service and the merger service, and the navigator built here is reused
        /// by the notification manager.
        /// </summary>
        public MainViewModel(
			IViewModelContext viewModelContext,
			IEventAggregator events,
            ContextWrapper context,
            ExceptionInvoker exInvoker,
            ProjectionsRepository.ConnectionListener connectionListenerSingleton,
			LocalStorage.IConnectionListener connectionListener,
			IDialogService dialogService,
            IUserFolderDocumentTracker userFolderDocumentTracker,
            IConnectionDialogService connectionDialogService,
            IApplicationSettingsProvider settingsProvider,
            Updater.Interface.IUpdatableApp updatableApp,
            IClientSettingsService clientSettingsService,
            IPilotStorageMounter pilotStorageMounter,
            IPilotStorage pilotStorage,
            IExtensionsObserver extensionsObserver,
            Client.ZipManager.IZipManager zipManager,
            IClientDialogsService clientDialogsService,
            Client.UnsavedChangesService.IUnsavedChangesService unsavedChangesService,
            IDocumentMergerService documentMergerService,
            ClientFeatures clientFeatures,
            ITaskTemplatesObserver taskTemplatesObserver,
            IDocumentTemplatesObserver documentTemplatesObserver,
            IReportsObserver reportsObserver,
            ICalendarObserver calendarObserver,
            Client.ECM.IFileConverter fileConverter,
            ILongProcessDialogManager longProcessDialogManager,
            PilotPrinterDocumentTracker pilotPrinterDocumentTracker,
            IExtensionCommandsService extensionCommandsService,
            ICommandsController commandsController,
            IPathInfoProvider pathInfoProvider,
            IConnectionSettingsStore connectionSettingsStore)
            : base(
			  viewModelContext,
			  context,
			  exInvoker,
			  connectionListenerSingleton,
			  connectionDialogService,
			  settingsProvider,
			  updatableApp,
			  clientSettingsService,
			  pilotStorageMounter,
			  extensionsObserver,
			  zipManager,
			  clientDialogsService,
			  unsavedChangesService,
			  clientFeatures,
              fileConverter,
			  connectionSettingsStore)
		{
			_userFolderDocumentTracker = userFolderDocumentTracker;
            _pilotPrinterDocumentTracker = pilotPrinterDocumentTracker;
            _extensionsObserver = extensionsObserver;
			_documentMergerService = documentMergerService;
            _calendarObserver = calendarObserver;
            _taskTemplatesObserver = taskTemplatesObserver;
            _documentTemplatesObserver = documentTemplatesObserver;
            _reportsObserver = reportsObserver;
            _longProcessDialogManager = longProcessDialogManager;
            _extensionCommandsService = extensionCommandsService;
            _commandsController = commandsController;
            _pathInfoProvider = pathInfoProvider;

            // Both commands take the view as their parameter; the tray menu passes the
            // application's main window when it binds them.
            HideMainViewCommand = new DelegateCommand<IClientMainView>(v => v.HideWindow()) { Caption = Client.Properties.Resources.miCollapse };
            ShowMainViewCommand = new DelegateCommand<IClientMainView>(v => v.ShowWindow()) { Caption = Client.Properties.Resources.miExpand };		
			// Registers this instance with the aggregator so Handle(ReconnectEventArgs) is called
			// on reconnects.
			events.Subscribe(this);
            viewModelContext.NewTabDashboardService.Initialize();

            TabHostModel = new TabHostViewModel(viewModelContext, _multiSelectManager, this, events, _longProcessDialogManager);
            var navigator = context.GetNavigationProvider();
            ((INavigationProviderInitializer)navigator).Initialize(_dialogService, connectionListener, TabHostModel, _pilotStorage, null, _extensionsObserver, _extensionsObserver, viewModelContext);
            // Registers the tab host as a source of unsaved changes, so pending edits in open tabs
            // are reported through that service.
            _unsavedChangesService.AddChangesProvider(TabHostModel);

			_documentMergerService.SetTabsService(TabHostModel);

			_notificationManager = new NotificationManager(events, context, dialogService, navigator, connectionListener, pilotStorage, _trayController, _extensionsObserver);
            // These two subscriptions drive the Notify overloads below, which refresh the menu
            // bindings.
            _extensionsObserver.Subscribe<IMainMenu>(this);
            _extensionsObserver.Subscribe<Welletec.Pilot.SDK.Menu.IMenu<MainViewContext>>(this);
            // The call's result is not awaited, so construction does not wait for the cleanup to
            // finish.
            TempCleaner.CleanAsync();
        }

        public DelegateCommand<IClientMainView> HideMainViewCommand { get; }
        public DelegateCommand<IClientMainView> ShowMainViewCommand { get; }

        /// <summary>
        /// The setter raises PropertyChanged so views bound to the tab host pick up a replaced
        /// instance.
        /// </summary>
        public TabHostViewModel TabHostModel
        {
            get { return _tabHostViewModel; }
            set
            {
                _tabHostViewModel = value;
                NotifyOfPropertyChange("TabHostModel");
            }
        }

		/// <summary>
		/// Each read of the property builds a new command object that opens the navigator in the
		/// current tab host.
		/// </summary>
		public ICommand ShowNavigatorCommand
		{
			get
			{
				return new DelegateCommand(
					() => 
					{
						TabHostModel.ShowNavigator();
                    });
			}
		}

        /// <summary>
        /// Diagnostic command: the thrown exception is left unhandled so the application's
        /// unexpected-error handling is exercised.
        /// </summary>
        public ICommand ShowTestUnexpectedError
        {
            get { return new DelegateCommand(() => { throw new Exception("test unexpected exception"); }); }
        }

        public ICommand ShowTestExpectedError
        {
            get { return new DelegateCommand(() => _dialogService.ShowError("expected")); }
        }

        public ICommand ShowTestServerError
        {
            get { return new DelegateCommand(() => _dialogService.ShowServerError("test server error")); }
        }

        public ICommand ShowUnacceptedChangesErrorWindow
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Guid.Empty is used as the object id because the exception exists only to
                    // display the dialog.
                    _dialogService.ShowUnacceptedError(new ChangeObjectException("test unaccepted change message", Guid.Empty), _context);
                });
            }
        }

        /// <summary>
        /// After a reconnect both trackers start again with processCurrent set, so files already
        /// present in their watched locations are handled as well as new ones.
        /// </summary>
        public void Handle(ReconnectEventArgs message)
        {
            _userFolderDocumentTracker.Start(processCurrent: true);
            _pilotPrinterDocumentTracker.Start(processCurrent: true);
        }

        /// <summary>
        /// ToList takes a snapshot of the extension services at the moment the property is read; a
        /// later change is seen only after Notify raises PropertyChanged.
        /// </summary>
        public IEnumerable<IMainMenu> ExtensionCommandsOld => _extensionsObserver.GetService<IMainMenu>().ToList();

        public IEnumerable<Welletec.Pilot.SDK.Menu.IMenu<MainViewContext>> ExtensionCommands => _extensionsObserver.GetService<Welletec.Pilot.SDK.Menu.IMenu<MainViewContext>>().ToList();

        /// <summary>
        /// The extensions' menus of both kinds, which the main window's menu picks by type.
        /// </summary>
        public IEnumerable<object> PluginMenus => ExtensionCommandsOld.Cast<object>().Concat(ExtensionCommands).ToList();

        /// <summary>
        /// PluginMenus also contains these menus, so its change notification is raised together
        /// with ExtensionCommandsOld.
        /// </summary>
        public void Notify(IEnumerable<IMainMenu> e)
        {
            NotifyOfPropertyChange("ExtensionCommandsOld");
            NotifyOfPropertyChange("PluginMenus");
        }

        /// <summary>
        /// Same as above for the SDK menu type: ExtensionCommands and the combined PluginMenus are
        /// both refreshed.
        /// </summary>
        public void Notify(IEnumerable<Welletec.Pilot.SDK.Menu.IMenu<MainViewContext>> e)
        {
            NotifyOfPropertyChange("ExtensionCommands");
            NotifyOfPropertyChange("PluginMenus");
        }

        /// <summary>
        /// Supplies the Pilot tray controller, whose context menu is built from this view model's
        /// commands.
        /// </summary>
        protected override ITrayController CreateTrayController(IExtensionsObserver extensions)
        {
            return new PilotTrayController(this, _dialogService, extensions);
        }

        /// <summary>
        /// Base unloading runs first. The tab host disposal and the observer unloads are queued on
        /// the application dispatcher at Normal priority, so they run on the UI thread after the
        /// method has returned.
        /// </summary>
        protected override void UnloadViewModel()
        {
            base.UnloadViewModel();
            System.Windows.Application.Current.Dispatcher.RunAsync(() =>
            {
                _tabHostViewModel?.Dispose();
                _taskTemplatesObserver.Unload();
                _documentTemplatesObserver.Unload();
                _reportsObserver.Unload();
            }, DispatcherPriority.Normal);
        }

        protected override void NotifyOrgUnitChanged()
        {
            TabHostModel.NotifyOrgUnitChanged();
        }

        /// <summary>
        /// Returns early while the repository is not initialised. Otherwise it attaches both
        /// extension handlers before Load, so progress and completion events raised during loading
        /// are caught. The remaining startup continues in ExtensionsObserverOnInitialized.
        /// </summary>
        protected override void OnRepositoryInitialized()
        {
            if (!_context.GetRepository().IsInitialized)
                return;

            InitializingText = VisualElements.Properties.Resources.InitializingExtensionsText;
            _extensionsObserver.ExtensionLoading += ExtensionsObserverOnExtensionLoading;
            _extensionsObserver.Initialized += ExtensionsObserverOnInitialized;
            _extensionsObserver.Load(
                _context,
                TabHostModel,
                ClientUpdatePanelViewModel.RestartClientCommand,
                _clientDialogsService,
                _pilotStorage,
                _settingsProvider,
                _viewModelContext.DocumentMergerService.GetDocumentMergerTab(TabHostModel),
                _viewModelContext.XpsViewerService.GetXpsViewerTab(TabHostModel),
                _extensionCommandsService,
                _commandsController,
                _pathInfoProvider,
                _viewModelContext,
                _viewModelContext.DocumentExplorerService.GetDocumentExplorerTab(TabHostModel),
                _viewModelContext.CalendarObserver,
                _viewModelContext.ReportExtension);
            // Templates, reports and the calendar are loaded right after the extension load call,
            // each with the same context.
            _taskTemplatesObserver.Load(_context);
            _reportsObserver.Load(_context);
            _documentTemplatesObserver.Load(_context);
            _calendarObserver.Load(_context);
            // The working-days calculator is registered only when an automation service provider
            // exists; if the provider is null the step is skipped.
            _context.GetAutomationServiceProvider()?.RegisterService<IAsyncWorkingDaysCalculator>(_calendarObserver.WorkingDaysCalculator);
            // The PropertyChanged notification for Theme is raised explicitly after the
            // assignment.
            Theme = _settingsProvider.Settings.Theme;
            NotifyOfPropertyChange("Theme");
        }

        /// <summary>
        /// Progress text is updated on the UI thread. Once the observer reports IsInitialized,
        /// further events are ignored so a late event cannot overwrite the tab-initialising text.
        /// </summary>
        private void ExtensionsObserverOnExtensionLoading(object sender, ExtensionLoadingEventArgs e)
        {
            _dialogService.OnUiThread(() =>
            {
                if (_extensionsObserver.IsInitialized)
                    return;

                InitializingText = string.Format(VisualElements.Properties.Resources.InitializingExtensionText, e.Title);
            });
        }

        /// <summary>
        /// Both handlers are detached on the first Initialized event, so this startup sequence runs
        /// only once. The tab work is queued at Background priority. Inside it the order is:
        /// reconnect tabs, base repository initialisation, TabHostModel.Init, clear IsInitializing,
        /// and only then enable tab state serialising.
        /// </summary>
        private void ExtensionsObserverOnInitialized(object sender, EventArgs e)
        {
            _dialogService.OnUiThread(() =>
            {
                _extensionsObserver.Initialized -= ExtensionsObserverOnInitialized;
                _extensionsObserver.ExtensionLoading -= ExtensionsObserverOnExtensionLoading;
                InitializingText = VisualElements.Properties.Resources.InitializingTabsText;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TabHostModel.Reconnect(_context, _multiSelectManager);
                    base.OnRepositoryInitialized();
                    TabHostModel.Init();
                    IsInitializing = false;
                    TabHostModel.EnableTabsStateSerializing();
                }), DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Opens the profile window with the UserProfileViewModel from the base class.
        /// </summary>
        protected override void ShowUserProfileDialog()
        {
            _dialogService.ShowUserProfileWindow(UserProfileViewModel);
        }
    }
}
