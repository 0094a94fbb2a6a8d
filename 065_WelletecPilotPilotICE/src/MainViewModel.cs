/*
 * View model behind the main window, built on MainViewModelBase, that owns the tab host, the tray
 * controller and the show/hide commands. The constructor creates the tab host, initializes the
 * context's navigation provider with it, creates the notification manager, and subscribes to the
 * event aggregator and the extensions observer. Once the repository is initialized, the tab host
 * is reconnected and initialized, and only then are extensions loaded with it and the services
 * they need. Later extension changes raise change notification for ExtensionCommands. A reconnect
 * event restarts the user-folder document tracker, and unloading disposes the tab host on the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.ProjectFiles;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Tools;
using IExtensionCommandsService = Welletec.Pilot.ClientCore.IExtensionCommandsService;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.XpsRender.Signatures;
using Microsoft.Practices.Prism.Commands;
using IConnectionListener = Welletec.Pilot.LocalStorage.IConnectionListener;
using ReconnectEventArgs = Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common.ReconnectEventArgs;

namespace Welletec.Pilot.PilotICE
{
    internal class MainViewModel : MainViewModelBase, IHandle<ReconnectEventArgs>, IListener<IMainMenu>
    {
        /// <summary>
        /// These commands take the MainView itself as the command parameter and call its HideWindow
        /// or ShowWindow. Their captions come from the client's localization resources.
        /// </summary>
        private readonly DelegateCommand<MainView> _hideMainViewCommand;
        private readonly DelegateCommand<MainView> _showMainViewCommand;
        private readonly IUserFolderDocumentTracker _userFolderDocumentTracker;
        private readonly IExtensionsObserver _extensionsObserver;
        private readonly IExtensionCommandsService _extensionCommandsService;
        private readonly IPathInfoProvider _pathInfoProvider;
        private TabHostViewModel _tabHostViewModel;

        public MainViewModel(IViewModelFactory viewModelFactory,
            IEventAggregator events,
            ContextWrapper context,
            ExceptionInvoker exInvoker,
            ConnectionListener connectionListenerSingleton,
            IConnectionListener connectionListener,
            IDialogService dialogService,
            IUserFolderDocumentTracker userFolderDocumentTracker,
            IConnectionDialogService connectionDialogService,
            IApplicationSettingsProvider settingsProvider,
            IUpdatableApp updatableApp,
            IClientSettingsService clientSettingsService,
            IPilotStorageMounter pilotStorageMounter,
            IPilotStorage pilotStorage,
            IExtensionsObserver extensionsObserver,
            IZipManager zipManager,
            IViewModelContext viewModelContext,
            ILongProcessDialogManager longProcessDialogManager,
            IClientDialogsService clientDialogsService,
            IExtensionCommandsService extensionCommandsService,
            IPathInfoProvider pathInfoProvider)
            : base(events, context, exInvoker, connectionListenerSingleton, connectionListener, dialogService, connectionDialogService, settingsProvider, updatableApp, clientSettingsService, pilotStorageMounter, pilotStorage, extensionsObserver, zipManager, viewModelContext, clientDialogsService)
        {
            _userFolderDocumentTracker = userFolderDocumentTracker;
            _extensionsObserver = extensionsObserver;
            _extensionCommandsService = extensionCommandsService;
            _pathInfoProvider = pathInfoProvider;
            _hideMainViewCommand = new DelegateCommand<MainView>(v => v.HideWindow())
            {
                Caption = Client.LocalizationResources.miCollapse
            };
            _showMainViewCommand = new DelegateCommand<MainView>(v => v.ShowWindow())
            {
                Caption = Client.LocalizationResources.miExpand
            };

            // Subscribing registers Handle(ReconnectEventArgs), which restarts the document
            // tracker on each reconnect.
            events.Subscribe(this);
            // _multiSelectManager and _trayController are fields of the base class. The tab host
            // receives this view model as one of its arguments.
            TabHostModel = new TabHostViewModel(viewModelContext, _multiSelectManager, this, events, longProcessDialogManager);
            ((INavigationProviderInitializer)context.GetNavigationProvider()).Initialize(dialogService, connectionListener, TabHostModel, pilotStorage, null, extensionsObserver, extensionsObserver, viewModelContext);
            // The notification manager gets the same navigation provider and the base's tray
            // controller.
            _notificationManager = new NotificationManager(events, context, dialogService, context.GetNavigationProvider(), connectionListener, pilotStorage, _trayController);
            // Registering as IListener<IMainMenu> means Notify is called when the set of IMainMenu
            // services changes.
            _extensionsObserver.Subscribe(this);
        }

        public DelegateCommand<MainView> HideMainViewCommand
        {
            get { return _hideMainViewCommand; }
        }

        public DelegateCommand<MainView> ShowMainViewCommand
        {
            get { return _showMainViewCommand; }
        }

        public TabHostViewModel TabHostModel
        {
            get { return _tabHostViewModel; }
            set
            {
                _tabHostViewModel = value;
                NotifyOfPropertyChange(() => TabHostModel);
            }
        }

        public ICommand ShowNavigatorCommand
        {
            // Every read of the property creates a new command object, and each one opens the
            // navigator on the current tab host.
            get { return new DelegateCommand(() => TabHostModel.ShowNavigator()); }
        }

        public void LocationChanged(object sender, EventArgs e)
        {
            TabHostModel.OnLocationChanged();
        }

        public void Handle(ReconnectEventArgs message)
        {
            // The tracker is started again on every reconnect message, not only the first one.
            _userFolderDocumentTracker.Start();
        }

        public IEnumerable<IMainMenu> ExtensionCommands
        {
            // The observer is queried on every read rather than cached, so the value reflects the
            // extensions loaded at that moment.
            get { return _extensionsObserver.GetService<IMainMenu>(); }
        }

        public void Notify(IEnumerable<IMainMenu> e)
        {
            // The argument is ignored; this only raises change notification so consumers read
            // ExtensionCommands again.
            NotifyOfPropertyChange(() => ExtensionCommands);
        }

        protected override ITrayController CreateTrayController(IExtensionsObserver extensions)
        {
            // The tray controller gets this view model and the dialog service's UI-thread
            // dispatcher.
            return new PilotTrayController(this, _dialogService.UiThreadDispatcher, extensions);
        }

        protected override void UnloadViewModel()
        {
            base.UnloadViewModel();
            // Disposal is queued on the application dispatcher rather than run inline, so it runs
            // after the base unload has returned. The null check covers a tab host that was never
            // set.
            Application.Current.Dispatcher.RunAsync(() =>
            {
                if (_tabHostViewModel != null)
                    _tabHostViewModel.Dispose();
            });
        }

        protected override void NotifyOrgUnitChanged()
        {
            TabHostModel.NotifyOrgUnitChanged();
        }

        protected override void OnRepositoryInitialized()
        {
            base.OnRepositoryInitialized();
            // Reconnect comes before Init, and extensions load last so they receive a tab host
            // that is already initialized. The merger, XPS viewer and explorer tabs passed to them
            // are created for that tab host.
            TabHostModel.Reconnect(_context, _multiSelectManager);
            TabHostModel.Init();
            _extensionsObserver.Load(_context, TabHostModel, ClientUpdatePanelViewModel.RestartClientCommand, _clientDialogsService, _pilotStorage, _settingsProvider,
                _viewModelContext.DocumentMergerService.GetDocumentMergerTab(TabHostModel), _viewModelContext.XpsViewerService.GetXpsViewerTab(TabHostModel), _extensionCommandsService,
                _viewModelContext.CommandsController, _pathInfoProvider, _viewModelContext, _viewModelContext.DocumentExplorerService.GetDocumentExplorerTab(TabHostModel),
                _viewModelContext.CalendarObserver, _viewModelContext.ReportExtension);
        }

        protected override void OnClientUpdateStateChanged(object sender, UpdateManager.ClientUpdateStateEventArgs e)
        {
            // The base handling runs first for every state.
            base.OnClientUpdateStateChanged(sender, e);

            // Only a downloaded update, ready to install, opens the update dialog; other states are left to the
            // base class.
            if (e.State == UpdateManager.ClientUpdateState.DownloadFinished)
            {
                // The dialog shows the restart-required message and the product name, and offers
                // the command that restarts the client and installs the update.
                _dialogService.ShowUpdateDialog(new UpdateManager.UpdateDialog.UpdateDialogViewModel(UpdateManager.Properties.Resources.PilotClientUpdateRestartRequiered, _updatableApp.GetProductName(), ClientUpdatePanelViewModel.RestartAndUpdateClientCommand));
            }
        }
    }
}
