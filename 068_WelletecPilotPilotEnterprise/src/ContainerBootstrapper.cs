/*
 * Builds the Unity container for the Enterprise client by constructing most services by hand, in
 * dependency order, and registering each finished object as an instance, so every consumer shares
 * one object. A few services are registered by type instead and built by Unity when first
 * resolved. The App object itself fills several interfaces, and many objects are registered under
 * two or three interfaces at once. One placeholder dialog service is registered early and given
 * its real inner service only after the ViewModelContext exists, so the order of the steps
 * matters.
 */
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Camera360;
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
using Welletec.Pilot.EnterpriseFeatures.ProjectImport;
using Welletec.Pilot.EnterpriseFeatures.XpsMerger;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Pilot.FastReports;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.PilotEnterprise.Reports;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.Pfm;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.XpsRender.Signatures;
using DevExpress.XtraReports.Extensions;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using DocumentProcessor = Welletec.Pilot.Client.Common.DocumentProcessor;
using IClientSettingsService = Welletec.Pilot.Client.IClientSettingsService;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using DocumentMergerService = Welletec.Pilot.EnterpriseFeatures.XpsMerger.DocumentMergerService;

namespace Welletec.Pilot.PilotEnterprise
{
    public class ContainerBootstrapper
    {
        /// <summary>
        /// Each constructor call receives objects built on earlier lines, so a step can only move
        /// below everything it takes; the two Resolve calls likewise need the type registrations
        /// above them.
        /// </summary>
        public static IUnityContainer BuildContainer(App app)
        {
            var container = new UnityContainer();

            // Wraps the current WPF application's dispatcher; Application.Current is set once an
            // App has been constructed, which holds here because App.BuildContainer calls this
            // method.
            var dispatcher = new ContextDispatcher(Application.Current.Dispatcher);
            container.RegisterInstance<IContextThreadDispatcher>(dispatcher);

            container.RegisterInstance<IApplicationSettingsProvider>(app);
            // RegisterInstance keeps the object for the container's lifetime, so this Resolve
            // returns the app object itself, typed as the settings interface.
            var provider = container.Resolve<IApplicationSettingsProvider>();

            // The app is registered under several interfaces; all of them resolve to the same App
            // object.
            container.RegisterInstance<IBalloonNotificationService>(app);

            // Регистрация с помощью App.cs
            container.RegisterInstance<Updater.Interface.IUpdatableApp>(app);

            container.RegisterInstance<ISupportExit>(app);

            var viewModelFactory = new ViewModelFactory(container);
            container.RegisterInstance<IViewModelFactory>(viewModelFactory);

            var eventAggregator = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(eventAggregator);

            var exceptionInvoker = new ExceptionInvoker();
            container.RegisterInstance(exceptionInvoker);

            // This raw listener is registered by its concrete type; constructors below that take
            // it directly receive the unwrapped object, while IConnectionListener resolves to the
            // dispatching wrapper built next.
            var projectionsListener = new ConnectionListener();
            container.RegisterInstance(projectionsListener);

            // The wrapper receives events from the raw listener and passes them on through the
            // context dispatcher.
            var connectionListener = new DispatchingConnectionListener(dispatcher, projectionsListener);
            container.RegisterInstance<IConnectionListener>(connectionListener);

            var connectionSettingsStore = new ConnectionSettingsStore(app);
            container.RegisterInstance<IConnectionSettingsStore>(connectionSettingsStore);

            var connectionDialogService = new ConnectionDialogService(connectionSettingsStore);
            container.RegisterInstance<IConnectionDialogService>(connectionDialogService);

            // Registers the WPF Dispatcher by its own type, separate from the
            // IContextThreadDispatcher wrapper above.
            container.RegisterInstance(Application.Current.Dispatcher);
            // Container-controlled lifetime makes the DialogService a singleton: the Resolve call
            // below creates it, and every later resolution returns that same object.
            container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());

            // Placeholder: its DialogService property is assigned only after ViewModelContext is
            // built further down, because the adapter it needs takes that context.
            var nullDialogService = new NullablePilotStorageDialogService();
            container.RegisterInstance<IPilotStorageDialogService>(nullDialogService);

            // All features enabled; the same value is registered and also passed to the FastReport
            // extension factory.
            const ClientFeatures clientFeatures = ClientFeatures.All;
            container.RegisterInstance(clientFeatures);

            var dialogService = container.Resolve<IDialogService>();
            // Not registered in the container; it is only handed to the user folder tracker.
            var fileWatcherService = new FileSystemWatcherService();

            // Created for the ProenterpriseMdiHost client type and registered twice, by concrete
            // type and by IContextWrapper, so both resolve to this one object.
            var contextWrapper = ContextWrapper.CreateInstance(ClientTypeCode.ProenterpriseMdiHost);

            container.RegisterInstance(contextWrapper);
            container.RegisterInstance<IContextWrapper>(contextWrapper);

            // One report storage feeds the registered IReportStorage, the Enterprise preview
            // service, the DevExpress designer extension, the extensions observer and the
            // FastReport factory.
            var reportStorage = new ReportStorage(contextWrapper);
            container.RegisterInstance<IReportStorage>(reportStorage);
            container.RegisterInstance<IReportPreviewService>(new ReportPreviewServiceEnterprise(reportStorage));
            // This is a global DevExpress registration, outside the Unity container, so it applies
            // process-wide.
            ReportStorageExtension.RegisterExtensionGlobal(new DesignReportStorageExtension(reportStorage));

            // Its ActiveVirtualFileSystemKind is read twice below, so the state listener factory
            // and the virtual file system are built for the same kind.
            var settingsService = new ClientSettingsService(app, new Registry());
            container.RegisterInstance<IClientSettingsService>(settingsService);

            var compressionService = new Pilot.ZipManager();
            container.RegisterInstance<IZipManager>(compressionService);

            // Constructed here but completed by Initialize once the report extension aggregator
            // exists further down.
            var multiSelectManager = new MultiSelectManager(contextWrapper, dialogService, exceptionInvoker, compressionService, dispatcher);
            container.RegisterInstance<IMultiSelectManager>(multiSelectManager);

            // Not registered; used only by the extensions observer.
            var reportProvider = new ReportParameterProvider();
            var extensionObserver = new ExtensionsObserver(dialogService, projectionsListener, exceptionInvoker, dispatcher, reportProvider, multiSelectManager, reportStorage);
            container.RegisterInstance<IExtensionsObserver>(extensionObserver);

            var stateListenerFactory = new ProjectItemStateListenerFactoryWin(extensionObserver, dialogService, settingsService.ActiveVirtualFileSystemKind);
            // The product name comes from the app through the settings provider, so the storage
            // gets the Enterprise name.
            var storage = new PilotStorage(VirtualFileSystemFactorySelector.Create(settingsService.ActiveVirtualFileSystemKind),
                new WinPlatformSpecifics(), exceptionInvoker, stateListenerFactory, provider.ProductName);

            // The one PilotStorage object serves storage, mounting and path lookups.
            container.RegisterInstance<IPilotStorage>(storage);
            container.RegisterInstance<IPilotStorageMounter>(storage);
            container.RegisterInstance<IPathInfoProvider>(storage);
            // The cache management dialog's cleaners: the cached files and the extensions' caches.
            container.RegisterInstance<ILocalCacheCleaner>(new Welletec.Pilot.VirtualFileSystem.LocalCacheCleaner(() => contextWrapper.GetFileStorage(), exceptionInvoker, storage));
            // Resolving IExtensionsCacheCleaner returns this object.
            container.RegisterInstance<IExtensionsCacheCleaner>(new Welletec.Pilot.Client.LocalCacheCleaner.ExtensionsCacheCleaner(exceptionInvoker));
            // One listener for every opening of the dialog, so a reopened dialog follows a running clean.
            container.RegisterSingleton<Welletec.Pilot.Client.Dialogs.CacheManagement.CommonCacheCleanerListener>();

            // The alias at the top makes this the EnterpriseFeatures XpsMerger implementation.
            var documentMergerService = new DocumentMergerService(storage, projectionsListener, exceptionInvoker, extensionObserver, dispatcher);
            container.RegisterInstance<IDocumentMergerService>(documentMergerService);

            // Not registered; shared by the user folder tracker and the printer document tracker.
            var documentService = new DocumentService(dialogService, documentMergerService);
            var userFolderTracker = new UserFolderDocumentTracker(documentService, fileWatcherService, dialogService, extensionObserver, contextWrapper, new EmailConverter(dispatcher));
            container.RegisterInstance<IUserFolderDocumentTracker>(userFolderTracker);

            // The same controller is passed to the file converter and the printer document
            // tracker.
            var exclusiveAccessController = new ExclusiveAccessController();
            container.RegisterInstance<IExclusiveAccessController>(exclusiveAccessController);

            var fileConverter = new FileConverter(exclusiveAccessController, provider);
            container.RegisterInstance<IFileConverter>(fileConverter);
            // The converter is registered both as the file converter and as a publish listener, so
            // both interfaces resolve to one object.
            container.RegisterInstance<IPublishListener>(fileConverter);

            var printFileTracker = new PilotPrinterDocumentTracker(documentService, dialogService, storage, extensionObserver, fileConverter, exclusiveAccessController);
            // Registered only by its concrete type.
            container.RegisterInstance(printFileTracker);

            var factory = new FastReportExtensionFactory();
            // Combines reports from the extensions observer with the FastReport extension created
            // for this report storage, feature set and context.
            var extensionAggregator = new ReportExtensionAggregator(extensionObserver, factory.Create(reportStorage, clientFeatures, contextWrapper));
            // Second step of the multi-select manager's setup, possible only now that the
            // aggregator exists.
            multiSelectManager.Initialize(extensionAggregator);
            container.RegisterInstance<IReportExtension2>(extensionAggregator);

            var unsavedChangesService = new UnsavedChangesService();
            container.RegisterInstance<IUnsavedChangesService>(unsavedChangesService);

            var barcodeSearchService = new BarcodeSearchService();
            container.RegisterInstance<IBarcodeSearchService>(barcodeSearchService);

            // Fully qualified to choose the EnterpriseFeatures project import service.
            var importService = new Welletec.Pilot.EnterpriseFeatures.ProjectImport.ImportService();
            container.RegisterInstance<IImportService>(importService);

            container.RegisterInstance<IExtensionContextMenuFiller>(new ExtensionContextMenuFiller(extensionObserver, storage, dispatcher));

            // Registered by type as a singleton and built by Unity at the Resolve call below from
            // the registrations present at that point.
            container.RegisterType<ICommandsController, CommandsController>(new ContainerControlledLifetimeManager());
            var taskTemplatesObserver = new TaskTemplatesObserver(dispatcher);
            container.RegisterInstance<ITaskTemplatesObserver>(taskTemplatesObserver);
            // One observer answers both the observer and the provider interface; the reports and
            // document templates observers below follow the same pattern.
            container.RegisterInstance<ITaskTemplatesProvider>(taskTemplatesObserver);

            var reportsObserver = new ReportsObserver(dispatcher);
            container.RegisterInstance<IReportsObserver>(reportsObserver);
            container.RegisterInstance<IReportsProvider>(reportsObserver);
            
            var xpsViewerService = new XpsViewerService();
            container.RegisterInstance<IXpsViewerService>(xpsViewerService);
            var docsExplorerService = new DocumentExplorerService();
            container.RegisterInstance<IDocumentExplorerService>(docsExplorerService);
            var documentTemplatesObserver = new DocumentTemplatesObserver(dispatcher);
            container.RegisterInstance<IDocumentTemplatesObserver>(documentTemplatesObserver);
            container.RegisterInstance<IDocumentTemplatesProvider>(documentTemplatesObserver);
            container.RegisterInstance<ILongProcessDialogManager>(new LongProcessDialogManager(dialogService));

            container.RegisterInstance<IExtensionCommandsService>(new ExtensionCommandsService(extensionObserver, dispatcher));

            var calendarObserver = new CalendarObserver(dispatcher);
            container.RegisterInstance<ICalendarObserver>(calendarObserver);

            var documentProcessor = new DocumentProcessor(contextWrapper, dialogService);
            container.RegisterInstance<IDocumentProcessor>(documentProcessor);

            var newTabDashboardService = new NewTabDashboardService();
            container.RegisterInstance<INewTabDashboardService>(newTabDashboardService);

            var externalFilesService = new ExternalFilesService();
            container.RegisterInstance<IExternalFilesService>(externalFilesService);

            container.RegisterInstance<IAuthorisationRequest>(app);

            // Unity builds CommandsController here; it must come after every registration its
            // constructor needs.
            var commandController = container.Resolve<ICommandsController>();
            // Bundles the shared services into one context object that later services, such as the
            // client dialogs service and the preview model builder, receive instead of separate
            // dependencies.
            var dependencyResolve = new ViewModelContext(dialogService, contextWrapper, connectionListener, storage, extensionObserver,
                barcodeSearchService, viewModelFactory, eventAggregator, importService, documentTemplatesObserver, commandController, taskTemplatesObserver,
                reportsObserver, documentMergerService, xpsViewerService, docsExplorerService, documentProcessor, newTabDashboardService, externalFilesService, extensionAggregator,
                calendarObserver);
            

            // Необходимо переинициализировать текущие сервисы, т.к. они были проинициализированы в конструкторе без необходимых зависимостей, но с нулевыми значениями
            nullDialogService.DialogService = new PilotStorageDialogServiceAdapter(dialogService, dependencyResolve, contextWrapper, storage);

            // Registered after the placeholder has been given its inner service.
            container.RegisterInstance<IViewModelContext>(dependencyResolve);
            // Резолв необходимых сервисов, которые зависят от IViewModelContext

            var clientDialogsService = ClientDialogsService.CreateInstance(dependencyResolve);
            // Resolving IClientDialogsService returns this object.
            container.RegisterInstance<IClientDialogsService>(clientDialogsService);

            // Регистрация сервиса предпросмотра
            container.RegisterInstance<IPreviewModelBuilder>(new PreviewModelBuilder(dependencyResolve, contextWrapper));

            // Регистрация сервиса просмотра 3D-моделей и 360 изображений
            container.RegisterInstance<ICamera360TabFeature>(new Camera360Feature());

            // The edition the objects view asks for (ObjectsViewModel.IsEnterprise).
            container.RegisterType<Welletec.Pilot.ClientCore.IFeatureService, PilotIceEnterpriseFeatureService>();

            // The caller, App.BuildContainer, receives the filled container.
            return container;
        }
    }
}
