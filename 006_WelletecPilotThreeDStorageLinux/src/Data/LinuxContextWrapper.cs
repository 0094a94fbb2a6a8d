/*
 * Builds and holds the client's data context and exposes its parts through IContextWrapper, while
 * also serving as several of the listeners the context calls back. BuildContext disposes any
 * earlier Context and unhooks the old repository from the long-lived listener aggregators. It then
 * creates fresh sync state, automation and numerator services and starts Context.Build. When Build
 * reports readiness, work is handed to the dispatcher to create the projections repository and
 * settings provider, register the repository as a listener, initialize it and raise Initialized.
 * Getters forward to the current Context or return what the last build produced; values made in
 * the dispatched callback stay null until that callback has run.
 */
using System;
using System.Net.Security;
using System.Reflection;

using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.ThreeDStorageLinux.Stubs;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Utils;
using AutomationServiceProvider = Welletec.Pilot.AutomationScripts.AutomationServiceProvider;
using IAutomationServiceProvider = Welletec.Pilot.AutomationScripts.IAutomationServiceProvider;
using IAutomationLogger = Welletec.Pilot.AutomationScripts.IAutomationLogger;
using IExternalActivityTypeService = Welletec.Pilot.AutomationScripts.IExternalActivityTypeService;
using IExtensionsActivityService = Welletec.Pilot.AutomationScripts.IExtensionsActivityService;
using IActivityRegistryService = Welletec.Pilot.AutomationScripts.IActivityRegistryService;
using IDocumentSignerFactory = Welletec.Pilot.AutomationScripts.IDocumentSignerFactory;
using AutomationTypesResolver = Welletec.Pilot.AutomationScripts.AutomationTypesResolver;
using ExternalActivityTypeService = Welletec.Pilot.AutomationScripts.ExternalActivityTypeService;
using ActivityRegistryService = Welletec.Pilot.AutomationScripts.ActivityRegistryService;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using IExtensionsService = Welletec.Pilot.Common.IExtensionsService;
using DummyExtensionService = Welletec.Pilot.Common.DummyExtensionService;
using ConnectionStateEventArgs = Welletec.Pilot.Common.Connection.ConnectionStateEventArgs;
using VirtualDriveThreadProfiler = Welletec.Pilot.Client.ProjectFiles.VirtualDriveThreadProfiler;

namespace Welletec.Pilot.ThreeDStorageLinux.Data
{
    /// <summary>
    /// Implements the listener interfaces itself, so it can pass this as several callback targets
    /// into Context.Build.
    /// </summary>
    public class LinuxContextWrapper
        : IContextWrapper
        , IExceptionListener
        , ILicenseInfoListener
        , IDatabaseListener
        , ISyncListener
    {
        /// <summary>
        /// Backs the Initialized event through its add and remove accessors; it is raised once for
        /// each completed build.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _initialized =
            new FastSmartWeakEventThreadSafe<EventHandler>();

        /// <summary>
        /// Created once and passed to every Context.Build, so any listener registered here outlives
        /// a rebuild unless it is removed; the same holds for the messages aggregator below.
        /// </summary>
        private readonly DataProviderListenerAggregator _dataProviderListenerAggregator;

        private readonly MessagesProviderListenerAggregator _messagesProviderListenerAggregator;

        private readonly DummyChangeProcessor _changeProcessor;
        private readonly DummyExtensionService _extensionService;

        private readonly DummyNavigationProvider _navigationProvider = new DummyNavigationProvider();
        private readonly DummyUniquenessCheckService _uniquenessCheckService = new DummyUniquenessCheckService();

        private readonly IConnectionListenerInvoker _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Starts with the constructor's exception listener; each BuildContext adds its own
        /// listener, and HandleError goes through this aggregator.
        /// </summary>
        private readonly ExceptionListenerAggregator _exceptionListenerAggregator = new ExceptionListenerAggregator();

        private readonly ICallServiceDecorator _callServiceDecorator = CallServiceDecorator.Undecorated;
        /// <summary>
        /// Replaced on each BuildContext and null until the first build.
        /// </summary>
        private Context _context;
        private ConnectionCredentials _credentials;
        private ILocalCacheCleaner _localCacheCleaner;
        private string _localCachePath;

        private SyncStateProviderThreadSafe _syncStateProvider;
        private AutomationServiceProvider _automationServiceProvider;
        private AvailableForMeProvider _availableForMeProvider;
        private INumeratorsAppliedVerificationService _numeratorsAppliedVerificationService;
        private IProjectionsRepository _repository;
        private ISettingsProvider _settingsProvider;

        /// <summary>
        /// Only stores the collaborators and creates the aggregators and dummy services; no Context
        /// exists until BuildContext is called.
        /// </summary>
        public LinuxContextWrapper(IConnectionListenerInvoker connectionListener, IExceptionListener exceptionInvoker, 
            IContextThreadDispatcher dispatcher)
        {
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _exceptionListenerAggregator.AddListener(exceptionInvoker);
            _dataProviderListenerAggregator = new DataProviderListenerAggregator();
            _messagesProviderListenerAggregator = new MessagesProviderListenerAggregator();
            _changeProcessor = new DummyChangeProcessor();
            _extensionService = new DummyExtensionService(false);
        }

        /// <summary>
        /// Can be called again to rebuild. IsInitialized is set to false first, so callers checking
        /// it treat the old context as gone while the new one is built. onBuildCompleted runs on
        /// the dispatcher after the new repository is initialized and Initialized has been raised.
        /// </summary>
        public void BuildContext(ConnectionCredentials credentials, IExceptionListener exInvoker, 
            ILocalCacheCleaner localCacheCleaner, IConnectionSettingsStore connectionSettingsStore, 
            IEventAggregator eventAggregator, string localCachePath, Action onBuildCompleted)
        {
            IsInitialized = false;
            _context?.Dispose();
            // The previous repository is removed from the aggregators that outlive the context.
            // Without this step, events from the new context would also reach the old repository.
            var previousDataListener = _repository as IDataProviderListener;
            if (previousDataListener != null)
                UnregisterDataProviderListener(previousDataListener);
            var previousMessagesListener = _repository as IMessagesProviderListener;
            if (previousMessagesListener != null)
                UnregisterMessagesProviderListener(previousMessagesListener);
            _context = new Context(102);
            _credentials = credentials;
            _localCacheCleaner = localCacheCleaner;
            _localCachePath = localCachePath;
            RegisterExceptionListener(exInvoker);

            var databaseSettingsKeeper = new DatabaseSettingsKeeper(localCachePath);
            // The sync state provider reports through the same data-provider aggregator that the
            // repository is later registered on.
            _syncStateProvider = new SyncStateProviderThreadSafe(new SyncStateProvider(_dataProviderListenerAggregator));
            _automationServiceProvider = BuildAutomationServiveProvider();
            _availableForMeProvider = new AvailableForMeProvider();
            // Receives this wrapper and the shared connection listener, so it works against
            // whatever repository the current build creates.
            _numeratorsAppliedVerificationService = new NumeratorsAppliedVerificationService(this, _dispatcher,
                _connectionListener);

            // Context.Build receives this wrapper as several of its listeners, along with the
            // long-lived aggregators. Its readiness callback receives a flag telling whether the
            // connection is online.
            _context.Build(_connectionListener, credentials, RemoteDatabaseIdResolverFactory.Instance,
                databaseSettingsKeeper, this, _exceptionListenerAggregator, this,
                _dataProviderListenerAggregator, _messagesProviderListenerAggregator,
                this, _syncStateProvider, isOnline =>
                {
                    // Repository setup is passed to the dispatcher's BeginInvoke, so it runs on
                    // that dispatcher and not on the thread that calls the readiness callback.
                    _dispatcher.BeginInvoke(() =>
                    {
                        // Each build gets its own prioritized queue and dispatcher adapter for the
                        // new repository.
                        var queue = new PrioritizedQueue(exInvoker, new VirtualDriveThreadProfiler());
                        var dispatcherAdapter = new ContextThreadDispatcherAdapter(queue);
                        var repository = new ProjectionsRepository.ProjectionsRepository(_context.DataProvider, _dispatcher, _syncStateProvider,
                            _context.MessagesProvider, _changeProcessor, _context.SubscriptionManager, queue,
                            dispatcherAdapter);
                        _repository = repository;
                        _settingsProvider = new SettingsProvider(_repository, _dispatcher);
                        // Registration happens before Initialize, so the repository is already
                        // listening when it initializes.
                        RegisterDataProviderListener(repository);
                        RegisterMessagesProviderListener(repository);
                        // The messages provider is opened here only when the context came up
                        // online. Later moves to Online are handled by ConnectionStateChanged,
                        // which is subscribed next.
                        if (isOnline)
                            _context.MessagesProvider.Open();
                        _connectionListener.ConnectionStateChanged += ConnectionStateChanged;
                        _repository.Initialize();
                        TaskTypesService = new RepositoryTaskTypesService(_repository, _dispatcher);
                        // IsInitialized becomes true only after the repository, settings provider
                        // and task type service exist, and before the Initialized subscribers and
                        // onBuildCompleted run.
                        IsInitialized = true;
                        _initialized.Raise(this, EventArgs.Empty);
                        onBuildCompleted();
                    });
                }, new DefaultChunkSizeStrategy(), _automationServiceProvider, connectionSettingsStore, null,
                _callServiceDecorator, new ExtensionsReloader(), false, 5000, null);
        }

        public bool IsInitialized { get; private set; }
        public event EventHandler Initialized
        {
            add { _initialized.Add(value); }
            remove { _initialized.Remove(value); }
        }

        /// <summary>
        /// Registers a dummy logger, dummy extensions-activity and signer services, an activity
        /// type service built from the types AutomationTypesResolver finds in this assembly, and an
        /// activity registry.
        /// </summary>
        private static AutomationServiceProvider BuildAutomationServiveProvider()
        {
            var automationServiceProvider = new AutomationServiceProvider();

            automationServiceProvider.RegisterService<IAutomationLogger>(new DummyAutomationLogger());

            var automationTypesResolver = new AutomationTypesResolver(typeof(LinuxContextWrapper).Assembly);
            automationServiceProvider.RegisterService<IExternalActivityTypeService>(
                new ExternalActivityTypeService(automationTypesResolver.Resolve()));
            automationServiceProvider.RegisterService<IExtensionsActivityService>(new DummyExtensionsActivityService());
            automationServiceProvider.RegisterService<IDocumentSignerFactory>(new DummyDocumentSignerFactory());
            automationServiceProvider.RegisterService<IActivityRegistryService>(new ActivityRegistryService());

            return automationServiceProvider;
        }

        public IProjectionsRepository GetRepository()
        {
            return _repository;
        }

        public ISettingsProvider GetSettingsProvider()
        {
            return _settingsProvider;
        }

        public ITaskTypesService TaskTypesService { get; private set; }

        public ClientFeatures GetClientFeatures()
        {
            return default(ClientFeatures);
        }

        public INodeSortingService SortingService { get; }

        public IUniquenessCheckService UniquenessCheckService
        {
            get { return _uniquenessCheckService; }
        }

        public INumeratorsAppliedVerificationService NumeratorsAppliedVerificationService
        {
            get { return _numeratorsAppliedVerificationService; }
        }

        public IExtensionsService GetExtensionsService()
        {
            return _extensionService;
        }

        public INavigationProvider GetNavigationProvider()
        {
            return _navigationProvider;
        }

        public string GetLocalCachePath()
        {
            return _localCachePath;
        }

        public IAvailableForMeProvider GetAvailableForMeProvider()
        {
            return _availableForMeProvider;
        }

        public ILocalCacheCleaner GetLocalCacheCleanQueue()
        {
            return _localCacheCleaner;
        }

        /// <summary>
        /// Reads from the current Context each time, so after a rebuild it returns the new
        /// context's subscription manager; the other Context getters below work the same way.
        /// </summary>
        public ISubscriptionManager GetSubscriptionManager()
        {
            return _context.SubscriptionManager;
        }

        /// <summary>
        /// Each call wraps the shared connection listener in a new DispatchingConnectionListener
        /// for the given dispatcher, and the caller disposes the object it receives.
        /// </summary>
        public IDisposableConnectionListener GetConnectionListener(IContextThreadDispatcher dispatcher)
        {
            return new DispatchingConnectionListener(dispatcher, _connectionListener);
        }

        public IChangeProcessor GetChangeProcessor()
        {
            return _changeProcessor;
        }

        public string GetArchiveFolder()
        {
            return _context.ArchiveFolder;
        }

        public IDataProvider GetDataProvider()
        {
            return _context.DataProvider;
        }

        public IMessagesProvider GetMessagesProvider()
        {
            return _context.MessagesProvider;
        }

        public IRemoteLicense GetRemoteLicense()
        {
            return _context.RemoteLicense;
        }

        public IFileLoadOperationFactory GetFileLoadOperationFactory()
        {
            return _context.FileLoadOperationFactory;
        }

        public IFileStorage GetFileStorage()
        {
            return _context.FileStorage;
        }

        /// <summary>
        /// Reads the credentials stored by the last BuildContext.
        /// </summary>
        public Uri GetConnectionString()
        {
            return _credentials.ServerUrl;
        }

        /// <summary>
        /// Returns a new wrapper around the stored credentials on each call.
        /// </summary>
        public IConnectionCredentials GetConnectionCredentials()
        {
            return new ConnectionCredentialsWrapper(_credentials);
        }

        public ISyncStateProvider GetSyncStateProvider()
        {
            return _syncStateProvider;
        }

        /// <summary>
        /// Adds to the shared aggregator, and BuildContext also calls this for its exception
        /// listener on every build.
        /// </summary>
        public void RegisterExceptionListener(IExceptionListener listener)
        {
            _exceptionListenerAggregator.AddListener(listener);
        }

        public void UnregisterExceptionListener(IExceptionListener listener)
        {
            _exceptionListenerAggregator.RemoveListener(listener);
        }

        public void RegisterDataProviderListener(IDataProviderListener listener)
        {
            _dataProviderListenerAggregator.AddListener(listener);
        }

        public void UnregisterDataProviderListener(IDataProviderListener listener)
        {
            _dataProviderListenerAggregator.RemoveListener(listener);
        }

        public void RegisterMessagesProviderListener(IMessagesProviderListener listener)
        {
            _messagesProviderListenerAggregator.AddListener(listener);
        }

        public void UnregisterMessagesProviderListener(IMessagesProviderListener listener)
        {
            _messagesProviderListenerAggregator.RemoveListener(listener);
        }

        void IDatabaseListener.Updating()
        {
        }

        void IDatabaseListener.Ready()
        {
        }

        void IDatabaseListener.Error(Exception exception)
        {
        }

        void ISyncListener.AddSyncObject(Guid id, string title)
        {
        }

        void ISyncListener.RemoveSyncObject(Guid id)
        {
        }

        /// <summary>
        /// Opens the messages provider on each Online event, which covers reconnects after the
        /// first open in the build callback.
        /// </summary>
        private void ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.State == ConnectionState.Online)
                _context.MessagesProvider.Open();
        }

        /// <summary>
        /// Disposes only the current Context; the aggregators and the repository are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }

        internal void BreakConnection()
        {
            _context.BreakConnection();
        }

        public void ForceOffline()
        {
            _context.ForceOffline();
        }

        /// <summary>
        /// Returns whatever the aggregator reports for the exception.
        /// </summary>
        public bool HandleError(Exception ex)
        {
            return _exceptionListenerAggregator.HandleError(ex);
        }

        public IAutomationServiceProvider GetAutomationServiceProvider()
        {
            return _automationServiceProvider;
        }

        public LicenseExternalData OnLicenseInfoReceived(LicenseExternalData licenseInfo)
        {
            return null;
        }
    }
}
