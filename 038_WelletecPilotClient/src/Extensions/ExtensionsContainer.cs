/*
 * Manages the client's extensions: it keeps one host per extension id, and gives each host its own
 * set of client services when it is created. AddExtension builds that set in
 * CreateExportsContainer and passes it to the host factory. RemoveExtension first drops the
 * services the extension registered, then removes its host and disposes it. Extensions can publish
 * services to each other through RegisterExtensionService, and GetExtensionsServices reads them
 * back for all extensions together. Subscribers to Changed are notified after each add and each
 * removal.
 */
namespace Welletec.Pilot.Client.Extensions
{
    using ClientCore;
    using ClientCore.ObjectCard.DependenciesInterfaces;
    using Common;
    using DataClasses;
    using DataModifier;
    using DocumentPreview;
    using LocalStorage;
    using Microsoft.Xaml.Behaviors.Core;
    using ProjectionsRepository;
    using PluginLoader.ClientHost;
    using PluginLoader.Loader;
    using PluginObjects;
    using PluginObjects.ExportObjects;
    using SDK;
    using SDK.Commands;
    using SDK.Common.WorkingDaysCalendar;
    using SDK.ObjectCard;
    using SDK.Reports;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using VirtualFileSystem;
    using VirtualFileSystem.Commands;
    using Xps;
    using Xps.SdkObjects;
    using XpsRender.Signatures;
    using global::Welletec.Pilot.Common;
    using IChatControlsProvider = Welletec.Pilot.SDK.IChatControlsProvider;
    using IElementBookAutoFillWorker = Welletec.Pilot.SDK.IElementBookAutoFillWorker;
    using AttributeFormatParser = Welletec.Pilot.Client.DataModifier.AttributeFormatParser;
    using TransitionManager = Welletec.Pilot.Common.TransitionManager;
    using XpsRenderer = Welletec.Pilot.Client.Xps.XpsRenderer;
    using DigitalSigner = Welletec.Pilot.Client.DigitalSigner;
    using XpsDigitalSigner = Welletec.Pilot.Client.XpsDigitalSigner;
    using DocumentMarkupsSerializer = Welletec.Pilot.Client.Xps.SdkObjects.DocumentMarkupsSerializer;

    /// <summary>
    /// Acts as the registry of loaded extension hosts, the resolver for services those hosts
    /// expose, and the store for services extensions register at run time.
    /// </summary>
    public class ExtensionsContainer : IExtensionContainer, IExtensionProvider, IExtensionsServiceProvider
    {
        private readonly IContextWrapper _context;
        private readonly IReportExtension2 _reportExtension;
        private readonly ITabsService _tabsService;
        private readonly IPilotDialogService _clientDialogService;
        private readonly IAttachmentToTaskAutoFillWorker _clientAttachmentToTaskWorker;
        private readonly IExtensionsObserver _extensionsObserver;
        private readonly IMultiSelectManager _multiSelectManager;
        private readonly IReportParameterProvider _reportParameterProvider;
        private readonly IReportStorage _reportStorage;
        private readonly IPilotStorage _storage;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITypeConfigurationParser _typeConfigurationParser;
        private readonly ITaskTemplateParser _taskTemplateParser;
        private readonly IDocumentViewControlProvider _viewControlProvider;
        private readonly IContextThreadDispatcher _uiThreadDispatcher;
        /// <summary>
        /// Maps an extension id to its loaded host. An id is present only when the factory returned
        /// a non-null host for it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ExtensionHost> _extensionHosts = new ConcurrentDictionary<Guid, ExtensionHost>();
        /// <summary>
        /// Two-level store: extension id, then the type a service was registered under, then every
        /// instance registered under that type. Duplicates are kept.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Type, List<object>>> _extensionsServices = new ConcurrentDictionary<Guid, ConcurrentDictionary<Type, List<object>>>();
        /// <summary>
        /// Holds the handlers added through the Changed event; RaiseChanged invokes them.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _changedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();
        private readonly IApplicationSettingsProvider _applicationSettingsProvider;
        private readonly IDocumentMergerTab _documentMergerTab;
        private readonly IXpsViewerTab _xpsViewerTab;
        private readonly IExtensionHostFactory _hostFactory;
        private readonly ICalendarObserver _calendarObserver;
        private readonly IExtensionCommandsService _extensionCommandsService;
        private readonly ICommandsController _commandsController;
        private readonly IPathInfoProvider _pathInfoProvider;
        private readonly IDocumentExplorerTab _documentExplorerTab;
        private readonly IChatControlsProvider _extensionChatControlsProvider;
        private readonly IObjectCardControlProvider _extensionObjectCardControlsProvider;
        private readonly IReportsProvider _reportsProvider;

        public ExtensionsContainer(
            IContextWrapper context,
            ITabsService tabsService,
            IPilotDialogService clientDialogService,
            IPilotStorage storage,
            IContextThreadDispatcher uiThreadDispatcher,
            IApplicationSettingsProvider applicationSettingsProvider,
            IDocumentMergerTab documentMergerTab,
            IXpsViewerTab xpsViewerTab,
            IExtensionHostFactory hostFactory,
            IExtensionCommandsService extensionCommandsService,
            ICommandsController commandsController,
            IPathInfoProvider pathInfoProvider,
            IChatControlsProvider extensionChatControlsProvider,
            IObjectCardControlProvider extensionObjectCardControlsProvider,
            IReportsProvider reportsProvider,
            IDocumentExplorerTab documentExplorerTab,
            IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFillWorker,
            IExtensionsObserver extensionsObserver,
            IReportParameterProvider reportParameterProvider,
            IMultiSelectManager multiSelectManager,
            IReportStorage reportStorage,
            ICalendarObserver calendarObserver,
            IDocumentViewControlProvider viewControlProvider,
            IReportExtension2 reportExtension)
        {
            _context = context;
            _reportExtension = reportExtension;
            _clientAttachmentToTaskWorker = attachmentToTaskAutoFillWorker;
            _extensionsObserver = extensionsObserver;
            _reportParameterProvider = reportParameterProvider;
            _multiSelectManager = multiSelectManager;
            _reportStorage = reportStorage;
            _tabsService = tabsService;
            _clientDialogService = clientDialogService;
            _storage = storage;
            _uiThreadDispatcher = uiThreadDispatcher;
            _applicationSettingsProvider = applicationSettingsProvider;
            _documentMergerTab = documentMergerTab;
            _xpsViewerTab = xpsViewerTab;
            _hostFactory = hostFactory;
            _calendarObserver = calendarObserver;
            _extensionCommandsService = extensionCommandsService;
            _commandsController = commandsController;
            _pathInfoProvider = pathInfoProvider;
            _extensionChatControlsProvider = extensionChatControlsProvider;
            _extensionObjectCardControlsProvider = extensionObjectCardControlsProvider;
            _reportsProvider = reportsProvider;
            _documentExplorerTab = documentExplorerTab;
            // The three parsers are created once here and shared by every extension, because
            // CreateExportsContainer only wraps them in per-extension host adapters. The attribute
            // parser takes the context's repository, so the context must already give a repository
            // at construction time.
            _attributeFormatParser = new AttributeFormatParser(context.GetRepository());
            _typeConfigurationParser = new ExtensionsTypeConfigurationParser();
            _taskTemplateParser = new TaskTemplateParser();
            _viewControlProvider = viewControlProvider;
}

        public event EventHandler Changed
        {
            add { _changedEvent.Add(value); }
            remove { _changedEvent.Remove(value); }
        }

        /// <summary>
        /// Loading an id that already has a host does nothing and raises no event. The host factory
        /// builds the host from the directory and a freshly built exports container.
        /// </summary>
        public void AddExtension(Guid id, string directory)
        {
            if (_extensionHosts.ContainsKey(id))
            {
                return;
            }

            var exports = CreateExportsContainer(id);
            var host = _hostFactory.GetExtensionHost(directory, exports, id);
            // When the factory returns null, nothing is stored, so a later call with the same id
            // tries to load again. Changed is still raised in that case.
            if (host != null)
            {
                _extensionHosts[id] = host;
            }

            RaiseChanged();
        }

        /// <summary>
        /// Ids without a host are ignored. The extension's registered services are cleared before
        /// its host leaves the map and is disposed, so GetExtensionsServices stops returning them
        /// first. Changed is raised once per removed extension.
        /// </summary>
        public void RemoveExtension(Guid id)
        {
            if (!_extensionHosts.TryGetValue(id, out var extension))
            {
                return;
            }

            RemoveExtensionServices(id);
            _extensionHosts.TryRemove(id, out _);
            extension.Dispose();
            RaiseChanged();
        }

        public void RemoveAll()
        {
            // Iterates over a copied list of keys, so RemoveExtension can take entries out of the
            // map during the loop. N loaded extensions raise Changed N times.
            foreach (var id in _extensionHosts.Keys.ToList())
            {
                RemoveExtension(id);
            }
        }

        /// <summary>
        /// Asks the extension's host which service types it exposes. An unknown id gives an empty
        /// list, not null.
        /// </summary>
        public IEnumerable<Type> GetAvailableServices(Guid extensionId)
        {
            if (!_extensionHosts.ContainsKey(extensionId))
            {
                return new List<Type>();
            }
            return _extensionHosts[extensionId].GetServices();
        }

        /// <summary>
        /// Gathers TService implementations from every loaded host and copies them into a list.
        /// Later adds or removals do not change a result that was already returned.
        /// </summary>
        public IEnumerable<TService> Resolve<TService>()
        {
            return _extensionHosts.Values.SelectMany(extension => extension.Resolve<TService>()).ToList();
        }

        /// <summary>
        /// Flattens all extensions and all registration types, then filters with OfType. A service
        /// therefore comes back for every type it implements, not only for the type it was
        /// registered under. The result is copied into a list.
        /// </summary>
        public IEnumerable<TService> GetExtensionsServices<TService>()
        {
            return _extensionsServices
                   .SelectMany(e => e.Value)
                   .SelectMany(t => t.Value)
                   .OfType<TService>().ToList();
        }

        /// <summary>
        /// The outer and inner dictionaries are created on first use for this extension and this
        /// TService. Registering the same instance twice stores it twice, so GetExtensionsServices
        /// returns it twice.
        /// </summary>
        public void RegisterExtensionService<TService>(TService service, Guid extensionId)
        {
            _extensionsServices
                .GetOrAdd(extensionId, k => new ConcurrentDictionary<Type, List<object>>())
                .GetOrAdd(typeof(TService), k => new List<object>())
                .Add(service);
        }

        /// <summary>
        /// Builds the services one extension can use. Repository, connection listener, file
        /// storage, license and settings are fetched from the context on each call and shared by
        /// the adapters below. Register receives a ready instance, while RegisterAsNew receives a
        /// factory delegate that builds the object when it runs.
        /// </summary>
        private ExportsContainer CreateExportsContainer(Guid extensionId)
        {
            var repository = _context.GetRepository();
            var dataObjectProvider = new StorageDataObjectProviderAdaptor(_storage);
            var connectionListener = _context.GetConnectionListener(_uiThreadDispatcher);
            var fileStorage = _context.GetFileStorage();
            var remoteLicense = _context.GetRemoteLicense();
            var settingsProvider = _context.GetSettingsProvider();

            var exportsContainer = new ExportsContainer();
            // The loader is created with high operation priority. The projections repository below
            // uses it together with the same repository and connection listener.
            var asyncObjectLoader = new AsyncObjectLoader(repository, connectionListener, null, OperationPriority.High);
            

            exportsContainer.Register<ILicenseManager>(new PluginLicenseManager(remoteLicense));
            exportsContainer.Register<IPluginProjectionsRepository>(new PluginObjectsRepository(repository, dataObjectProvider,
                _storage, _reportsProvider, connectionListener, _uiThreadDispatcher, asyncObjectLoader));
            exportsContainer.Register<IPilotStorageCommandController>(new PluginPilotStorageCommandController(_commandsController, _pathInfoProvider));

            exportsContainer.RegisterAsNew<ITaskModifier>(() => new PluginTaskModifier());
            // The factory captures this extension's id. Each object it builds gets a fresh
            // modifier from the repository, along with the shared file storage and backend.
            exportsContainer.RegisterAsNew<IObjectModifier>(() => new PluginObjectModifier(repository.NewModifier(), fileStorage, repository.AsBackend(), extensionId));
            exportsContainer.Register<IConnectionStateProvider>(new PluginConnectionStateProvider(connectionListener));
            exportsContainer.Register<IFileProvider>(new PluginFileProvider(fileStorage));

            // Tab access is wrapped together with the context's navigation provider, so an
            // extension works with tabs through this host adapter and not through the tabs service
            // directly.
            exportsContainer.Register<ITabServiceProviderCrossDomain>(new HostTabServiceProvider(_tabsService, _context.GetNavigationProvider()));

            exportsContainer.Register<IPilotDialogService>(new DialogServiceHost(_clientDialogService));
            exportsContainer.Register<IElementBookAutoFillWorker>(new PluginElementBookAutoFillWorkerHost(_clientAttachmentToTaskWorker));
            exportsContainer.Register<SDK.ITransitionManager>(new PluginTransitionManager(new TransitionManager(repository)));
            // The report parameter provider and report storage are registered as they are, so
            // every extension shares the same instances that this container holds.
            exportsContainer.Register<IReportParameterProvider>(_reportParameterProvider);
            exportsContainer.Register<IReportStorage>(_reportStorage);
            exportsContainer.Register<IPersonalSettings>(new PluginPersonalSettings(settingsProvider));
            exportsContainer.Register<ISearchService>(new PluginSearchService(repository, _uiThreadDispatcher, new Search.SearchExpressionContextService(_context)));
            exportsContainer.Register<IClientInfo>(new PluginClientInfo(_context.GetClientFeatures(),
                _applicationSettingsProvider, _context.GetConnectionString()));
            exportsContainer.Register<IXpsRender>(new XpsRenderer());
            new DocumentContainerFactory(_uiThreadDispatcher);
            exportsContainer.Register<IDocumentViewControlProvider>(_viewControlProvider);
            exportsContainer.Register<IFileSaver>(new FileSaver(_multiSelectManager, _context, _uiThreadDispatcher));
            exportsContainer.Register<IXpsMerger>(new PluginXpsMerger(_documentMergerTab));
            exportsContainer.Register<IXpsViewer>(new PluginXpsViewer(_xpsViewerTab));
            exportsContainer.Register<IDocumentExplorer>(new PluginDocumentExplorer(_documentExplorerTab));
            // Each signer built by this factory gets its own crypto provider manager, which is
            // wired to the extensions observer and the UI dispatcher.
            exportsContainer.RegisterAsNew<IDigitalSigner>(() => new DigitalSigner(new CryptoProviderManager(_extensionsObserver, _uiThreadDispatcher)));
            exportsContainer.RegisterAsNew<IXpsDigitalSigner>(() => new XpsDigitalSigner(_context, _uiThreadDispatcher));

            exportsContainer.Register<IAttributeFormatParser>(new AttributeFormatParserHost(_attributeFormatParser));
            exportsContainer.Register<IAttributeFormatParser>(new AttributeFormatParserHost(_attributeFormatParser));
            // The calendar service and the calendar manager use the same working-days calculator
            // taken from the calendar observer, together with the repository.
            exportsContainer.Register<IWorkingCalendarService>(new WorkingCalendarService(_calendarObserver.WorkingDaysCalculator, repository));
            exportsContainer.Register<IWorkingCalendarManager>(new WorkingCalendarManager(_calendarObserver.WorkingDaysCalculator, repository));
            exportsContainer.Register<ITypeConfigurationParser>(new TypeConfigurationParserHost(_typeConfigurationParser));
            exportsContainer.Register<ITaskTemplateParser>(new TaskTemplateParserHost(_taskTemplateParser));
            exportsContainer.Register<ICommandInvoker>(new PluginCommandInvoker(_extensionCommandsService));
            exportsContainer.Register<IChatControlsProvider>(new ChatControlsProvider(_extensionChatControlsProvider));
            exportsContainer.Register<IObjectCardControlProvider>(new ObjectCardControlProvider(_extensionObjectCardControlsProvider));
            // Hands the extension this container together with its own id. That id is the same key
            // RegisterExtensionService files services under and RemoveExtensionServices later
            // drops.
            exportsContainer.Register<IPluginExtensionsServiceProvider>(new PluginExtensionsServiceProvider(this, extensionId));
            exportsContainer.RegisterAsNew<IMessageBuilder>(() => new PluginMessageBuilder(repository.AsBackend()));
            exportsContainer.RegisterAsNew<SDK.DocumentAnnotations.IDocumentMarkupsSerializer>(() => new DocumentMarkupsSerializer());
            return exportsContainer;
        }

        /// <summary>
        /// Removes every service the extension registered, for all types at once. An id with no
        /// registrations is ignored.
        /// </summary>
        private void RemoveExtensionServices(Guid extensionId)
        {
            _extensionsServices.TryRemove(extensionId, out _);
        }

        /// <summary>
        /// Sends this container as the sender with empty event data to each handler held in
        /// _changedEvent.
        /// </summary>
        private void RaiseChanged()
        {
            _changedEvent.Raise(this, EventArgs.Empty);
        }
    }
}
