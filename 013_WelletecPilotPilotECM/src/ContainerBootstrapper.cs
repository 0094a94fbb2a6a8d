/*
 * Builds the client's Unity container. Most services are created with new and registered as
 * instances, so their constructor arguments are passed by hand, and each one must be built before
 * anything that takes it. Only a few types are registered for the container to build:
 * DialogService, CommandsController, the cache cleaner listener and the feature service. A handful
 * of shared objects are threaded through many constructors: the context dispatcher, exception
 * invoker, dialog service, context wrapper, extension observer and pilot storage. Two objects are
 * completed after construction to break cycles: the multi-select manager and the storage dialog
 * service. The optional callback runs last.
 */
using System;
using System.Windows;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.AutoImport.DocumentTrackers;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Services;
using Welletec.Pilot.Client.DocumentTemplates;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.PilotStorage.Commands;
using Welletec.Pilot.Client.Reports;
using Welletec.Pilot.Client.Reports.ReportsObserver;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.Services.BarcodeSearchService;
using Welletec.Pilot.Client.Services.DocumentExplorerService;
using Welletec.Pilot.Client.Services.ImportService;
using Welletec.Pilot.Client.Services.UnsavedChangesService;
using Welletec.Pilot.Client.Services.XpsMergerService;
using Welletec.Pilot.Client.Services.XpsViewerService;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.UnsavedChangesService;
using Welletec.Pilot.Client.WorkingDaysCalendar;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Pilot;
using Welletec.Pilot.Pilot.FastReports;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.Pfm;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.XpsRender.Signatures;
using Unity;
using Unity.Lifetime;
using IClientSettingsService = Welletec.Pilot.Client.IClientSettingsService;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.PilotECM
{
	public class ContainerBootstrapper
	{
		/// <summary>
		/// Called from App, so Application.Current is set. Registration order matters: anything a
		/// type-registered service resolves must already be registered when it is first resolved.
		/// The container of 013, 065 and 019: each passes its licence type, 065 its own zip manager
		/// and 019 its own registrations, made last.
		/// </summary>
		public static IUnityContainer BuildContainer(ClientApp app, int licenseType = 101, IZipManager ownZipManager = null, Action<IUnityContainer> registerOwn = null)
		{
			// A fresh container is made on every call, so nothing is shared between calls.
			var unityContainer = new UnityContainer();

			// This one dispatcher wraps the WPF application dispatcher and is passed to the
			// listeners, observers and services below that take a context dispatcher.
			var contextDispatcher = new ContextDispatcher(Application.Current.Dispatcher);
			unityContainer.RegisterInstance<IContextThreadDispatcher>(contextDispatcher);

			unityContainer.RegisterInstance<IApplicationSettingsProvider>(app);
			// Resolving returns the same app instance registered on the line above. The settings
			// are used later for the product name and the file converter.
			var applicationSettings = unityContainer.Resolve<IApplicationSettingsProvider>();

			// The same app object is registered under several interfaces, so each of them resolves
			// to it.
			unityContainer.RegisterInstance<IBalloonNotificationService>(app);
			unityContainer.RegisterInstance<IUpdatableApp>(app);
			unityContainer.RegisterInstance<ISupportExit>(app);

			var viewModelFactory = new ViewModelFactory(unityContainer);
			unityContainer.RegisterInstance<IViewModelFactory>(viewModelFactory);

			var eventAggregator = new EventAggregator();
			unityContainer.RegisterInstance<IEventAggregator>(eventAggregator);

			// Registered under its concrete type only, so it must be resolved as ExceptionInvoker.
			var exceptionInvoker = new ExceptionInvoker();
			unityContainer.RegisterInstance(exceptionInvoker);

			var connectionManagerWatcher = new ConnectionListener();
			// The raw listener is registered by its concrete type and goes to ExtensionsObserver.
			// IConnectionListener resolves to the dispatching wrapper below, which is what
			// ViewModelContext receives.
			unityContainer.RegisterInstance(connectionManagerWatcher);

			var dispatchingConnectionListener = new DispatchingConnectionListener(contextDispatcher, connectionManagerWatcher);
			unityContainer.RegisterInstance<IConnectionListener>(dispatchingConnectionListener);

			var connectionSettingsStore = new ConnectionSettingsStore(app);
			unityContainer.RegisterInstance<IConnectionSettingsStore>(connectionSettingsStore);

			var connectionDialogService = new ConnectionDialogService(connectionSettingsStore);
			unityContainer.RegisterInstance<IConnectionDialogService>(connectionDialogService);

			// Registered under its concrete Dispatcher type, so container-built types that ask for
			// a Dispatcher get the application's one.
			unityContainer.RegisterInstance(Application.Current.Dispatcher);
			// ContainerControlledLifetimeManager makes one instance per container. It is created
			// at the first resolve, so anything its constructor needs must be registered before
			// that point.
			unityContainer.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());

			// Registered early, but its DialogService property is only assigned after the view
			// model context exists, near the end of this method.
			var documentDialogService = new NullablePilotStorageDialogService();
			unityContainer.RegisterInstance<IPilotStorageDialogService>(documentDialogService);

			// The constant is registered as an instance and also passed to the FastReport
			// extension factory.
			const ClientFeatures clientFeatures = ClientFeatures.All;
			unityContainer.RegisterInstance(clientFeatures);

			// The first resolve creates the singleton. The same instance is passed to the services
			// below and returned by any later Resolve<IDialogService>.
			var dialogService = unityContainer.Resolve<IDialogService>();
			var documentMergerService = new DocumentMergerService();
			unityContainer.RegisterInstance<IDocumentMergerService>(documentMergerService);
			// Neither the document service nor the watcher is registered. They are only passed to
			// the two document trackers.
			var documentService = new DocumentService(dialogService, documentMergerService);
			var fileSystemWatcherService = new FileSystemWatcherService();

			// Registered both by concrete type and by interface. Both resolve to this one object,
			// built for the caller's licence type (101 by default).
			var contextWrapper = ContextWrapper.CreateInstance(licenseType);
			unityContainer.RegisterInstance(contextWrapper);
			unityContainer.RegisterInstance<IContextWrapper>(contextWrapper);

			var reportStorage = new ReportStorage(contextWrapper);
			unityContainer.RegisterInstance<IReportStorage>(reportStorage);

			var clientSettingsService = new ClientSettingsService(app, new Registry());
			unityContainer.RegisterInstance<IClientSettingsService>(clientSettingsService);

			// A caller-supplied zip manager takes the place of the default. With the default null
			// argument, a new ZipManager is created.
			var zipManager = ownZipManager ?? new ZipManager();
			unityContainer.RegisterInstance<IZipManager>(zipManager);

			// Built before the report extension aggregator exists. ExtensionsObserver needs this
			// manager, and the aggregator needs ExtensionsObserver, so the aggregator is handed in
			// later through Initialize.
			var multiSelectManager = new MultiSelectManager(contextWrapper, dialogService, exceptionInvoker, zipManager, contextDispatcher);
			unityContainer.RegisterInstance<IMultiSelectManager>(multiSelectManager);

			var extensionService = new ExtensionsObserver(dialogService,
																connectionManagerWatcher,
																exceptionInvoker,
																contextDispatcher,
																reportParamProvider: new ReportParameterProvider(),
																multiSelectManager,
																reportStorage);

			unityContainer.RegisterInstance<IExtensionsObserver>(extensionService);

			// The same ActiveVirtualFileSystemKind setting picks both the state listener and the
			// file-system factory. It is read once, while the container is built.
			var stateListenerFactory = new ProjectItemStateListenerFactoryWin(extensionService, dialogService, clientSettingsService.ActiveVirtualFileSystemKind);
			var pilotStorage = new PilotStorage(VirtualFileSystemFactorySelector.Create(clientSettingsService.ActiveVirtualFileSystemKind),
												new WinPlatformSpecifics(),
												exceptionInvoker,
												stateListenerFactory,
												applicationSettings.ProductName);

			// One PilotStorage object serves three interfaces.
			unityContainer.RegisterInstance<IPilotStorage>(pilotStorage);
			unityContainer.RegisterInstance<IPilotStorageMounter>(pilotStorage);
			unityContainer.RegisterInstance<IPathInfoProvider>(pilotStorage);
			// The cache management dialog's cleaners: the cached files and the extensions' caches.
			unityContainer.RegisterInstance<ILocalCacheCleaner>(new Welletec.Pilot.VirtualFileSystem.LocalCacheCleaner(() => contextWrapper.GetFileStorage(), exceptionInvoker, pilotStorage));
			unityContainer.RegisterInstance<IExtensionsCacheCleaner>(new Welletec.Pilot.Client.LocalCacheCleaner.ExtensionsCacheCleaner(exceptionInvoker));
			// One listener for every opening of the dialog, so a reopened dialog follows a running clean.
			unityContainer.RegisterSingleton<Welletec.Pilot.Client.Dialogs.CacheManagement.CommonCacheCleanerListener>();

			var documentTracker = new UserFolderDocumentTracker(documentService,
																fileSystemWatcherService,
																dialogService,
																extensionService,
																contextWrapper,
																new EmailConverter(contextDispatcher));

			unityContainer.RegisterInstance<IUserFolderDocumentTracker>(documentTracker);

			var exclusiveAccessController = new ExclusiveAccessController();

			unityContainer.RegisterInstance<IExclusiveAccessController>(exclusiveAccessController);

			// One FileConverter object is registered as both IFileConverter and IPublishListener.
			// The printer tracker below receives the same object.
			var onlyOfficesEditor = new FileConverter(exclusiveAccessController, applicationSettings);
			unityContainer.RegisterInstance<IFileConverter>(onlyOfficesEditor);
			unityContainer.RegisterInstance<IPublishListener>(onlyOfficesEditor);

			var pilotPrinterDocumentTracker = new PilotPrinterDocumentTracker(documentService,
																		dialogService,
																		pilotStorage,
																		extensionService,
																		onlyOfficesEditor,
																		exclusiveAccessController);

			// Registered only under its concrete type.
			unityContainer.RegisterInstance(pilotPrinterDocumentTracker);

			var fastReportExtensionFactory = new FastReportExtensionFactory();
			// The aggregator combines the extension observer with a FastReport extension built
			// from the report storage, client features and context wrapper.
			var extensionAggregator = new ReportExtensionAggregator(extensionService,
													fastReportExtensionFactory.Create(reportStorage, clientFeatures,
																						contextWrapper));

			// Completes the multi-select manager with the aggregator, closing the cycle that
			// begins at its construction.
			multiSelectManager.Initialize(extensionAggregator);

			unityContainer.RegisterInstance<IReportExtension2>(extensionAggregator);

			var unsavedChanges = new UnsavedChangesService();
			unityContainer.RegisterInstance<IUnsavedChangesService>(unsavedChanges);

			var barcodeSearchService = new BarcodeSearchService();
			unityContainer.RegisterInstance<IBarcodeSearchService>(barcodeSearchService);

			var importService = new ImportService();
			unityContainer.RegisterInstance<IImportService>(importService);

			var xpsViewerService = new XpsViewerService();
			unityContainer.RegisterInstance<IXpsViewerService>(xpsViewerService);

			var documentExplorerService = new DocumentExplorerService();
			unityContainer.RegisterInstance<IDocumentExplorerService>(documentExplorerService);

			unityContainer.RegisterInstance<IExtensionContextMenuFiller>(new ExtensionContextMenuFiller(extensionService, pilotStorage, contextDispatcher));

			// Container-built singleton. It is first created at the resolve before
			// ViewModelContext, from the registrations present at that moment.
			unityContainer.RegisterType<ICommandsController, CommandsController>(new ContainerControlledLifetimeManager());

			var taskTemplatesObserver = new TaskTemplatesObserver(contextDispatcher);
			unityContainer.RegisterInstance<ITaskTemplatesObserver>(taskTemplatesObserver);
			unityContainer.RegisterInstance<ITaskTemplatesProvider>(taskTemplatesObserver);

			var calendarObserver = new CalendarObserver(contextDispatcher);
			unityContainer.RegisterInstance<ICalendarObserver>(calendarObserver);

			var documentTemplatesObserver = new DocumentTemplatesObserver(contextDispatcher);
			unityContainer.RegisterInstance<IDocumentTemplatesObserver>(documentTemplatesObserver);
			unityContainer.RegisterInstance<IDocumentTemplatesProvider>(documentTemplatesObserver);

			var reportsObserver = new ReportsObserver(contextDispatcher);
			unityContainer.RegisterInstance<IReportsObserver>(reportsObserver);
			unityContainer.RegisterInstance<IReportsProvider>(reportsObserver);

			unityContainer.RegisterInstance<ILongProcessDialogManager>(new LongProcessDialogManager(dialogService));

			unityContainer.RegisterInstance<IExtensionCommandsService>(new ExtensionCommandsService(extensionService, contextDispatcher));

			var documentProcessor = new DocumentProcessor(contextWrapper, dialogService);

			unityContainer.RegisterInstance<IDocumentProcessor>(documentProcessor);

			var newTabDashboardService = new NewTabDashboardService();
			unityContainer.RegisterInstance<INewTabDashboardService>(newTabDashboardService);

			var externalFilesService = new ExternalFilesService();
			unityContainer.RegisterInstance<IExternalFilesService>(externalFilesService);

			unityContainer.RegisterInstance<IAuthorisationRequest>(app);

			var commandsController = unityContainer.Resolve<ICommandsController>();

			// Gathers the shared services, so it is built only after all of its arguments exist.
			// The adapter, the client dialogs service and the preview builder below all take it.
			var viewModelContext = new ViewModelContext(dialogService,
														contextWrapper,
														dispatchingConnectionListener,
														pilotStorage,
														extensionService,
														barcodeSearchService,
														viewModelFactory,
														eventAggregator,
														importService,
														documentTemplatesObserver,
														commandsController,
														taskTemplatesObserver,
														reportsObserver,
														documentMergerService,
														xpsViewerService,
														documentExplorerService,
														documentProcessor,
														newTabDashboardService,
														externalFilesService,
														extensionAggregator,
														calendarObserver);

			unityContainer.RegisterInstance<IViewModelContext>(viewModelContext);

			// Completes the storage dialog service registered earlier. The adapter needs
			// viewModelContext, so it can only be attached now. Holders of
			// IPilotStorageDialogService keep the same object and see the adapter from here on.
			documentDialogService.DialogService = new PilotStorageDialogServiceAdapter(dialogService, viewModelContext, contextWrapper, pilotStorage);
			unityContainer.RegisterInstance<IClientDialogsService>(ClientDialogsService.CreateInstance(viewModelContext));

			var previewModelBuilder = new PreviewModelBuilder(viewModelContext, contextWrapper);
			unityContainer.RegisterInstance<IPreviewModelBuilder>(previewModelBuilder);
			// The new-tab page's 360-degree photo tab asks for it (TabViewModel.AddEnterpriseCommands), as in 068.
			unityContainer.RegisterInstance<ICamera360TabFeature>(new Welletec.Pilot.Camera360.Camera360Feature());

			// The edition the objects view asks for (ObjectsViewModel.IsEnterprise, IsBim).
			unityContainer.RegisterType<Welletec.Pilot.ClientCore.IFeatureService, Welletec.Pilot.Pilot.PilotIceFeatureService>();

			// Runs after every other registration. A type registered again here replaces the
			// earlier mapping for later resolves, but objects already created above keep what they
			// were given.
			registerOwn?.Invoke(unityContainer);
			return unityContainer;
		}
	}
}
