/*
 * Holds the client's single process-wide session state: it owns an inner Context and rebuilds it
 * on every BuildContext call, wiring listener aggregators and automation services into it and,
 * once the inner context reports back, the projections repository and the services layered on top
 * of it. Callers obtain the object through CreateInstance, call BuildContext with credentials and
 * collaborators, and wait for the Initialized event or the onBuildCompleted callback before
 * relying on repository-backed getters. The three listener aggregators are replaced on each build,
 * so listeners registered earlier do not carry over to the new session. Going online reopens the
 * messages provider once initialized, and Dispose tears everything down and clears the static
 * instance.
 */
using System.Linq;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.CallRecorder;
using Welletec.Pilot.LocalStorage.Messages;
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Client.Services.ChangeProcessorService;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common.Connection;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using ConnectionStateEventArgs = Welletec.Pilot.Common.Connection.ConnectionStateEventArgs;
using Connection = Welletec.Pilot.Common.Connection;
using IChangeProcessor = Welletec.Pilot.ProjectionsRepository.IChangeProcessor;
using UniquenessCheckService = Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification.UniquenessCheckService;

namespace Welletec.Pilot.Client
{
    public sealed class ContextWrapper : IContextWrapper, IContext, IFileContext, ICredentialsProvider, IExceptionListener, IDisposable
    {
        /// <summary>
        /// Log entries from this class are written under the inner Context type's logger name.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (Context));
        /// <summary>
        /// Holds the Initialized subscribers; it is raised from the build callback, on the
        /// dispatcher, after each successful build.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _initialized = new FastSmartWeakEventThreadSafe<EventHandler>();
        /// <summary>
        /// Kept so every rebuild constructs its Context with the same license type given to
        /// CreateInstance.
        /// </summary>
        private readonly int _licenseType;
        /// <summary>
        /// Replaced on every BuildContext; the instance made in the constructor exists so the first
        /// Clear has a context to dispose.
        /// </summary>
        private Context _context;
        /// <summary>
        /// Placeholder until the build callback installs an SdkChangeProcessor; a rebuild does not
        /// reset it to the placeholder.
        /// </summary>
        private IChangeProcessor _changeProcessor = new DummyChangeProcessor();
        private INodeSortingService _sortingService;

        /// <summary>
        /// These start non-null so registration calls made before the first BuildContext do not
        /// fail, but BuildContext replaces all three with empty aggregators.
        /// </summary>
        private DataProviderListenerAggregator _dataProviderListenerAggregator = new DataProviderListenerAggregator();
        private ExceptionListenerAggregator _exceptionListenerAggregator = new ExceptionListenerAggregator();
        private MessagesProviderListenerAggregator _messagesProviderListenerAggregator = new MessagesProviderListenerAggregator();

        private ProjectionsRepository.ProjectionsRepository _repository;
        private ClientFeatures _clientFeatures;
        private ISettingsProvider _settingsProvider;
        private INavigationProvider _navigationProvider;
        private ConnectionListener _connectionListener;
        private ISyncStateProvider _syncStateProvider;
        private IExtensionsService _extensionsService;
        private string _localCachePath;
        /// <summary>
        /// Returned by GetAvailableForMeProvider until the build callback swaps in the real
        /// provider.
        /// </summary>
        private IAvailableForMeProvider _availableForMeProvider = new DummyAvailableForMeProvider();
        /// <summary>
        /// Stays undecorated unless call recording is enabled on the command line; Dispose disposes
        /// whichever decorator is held.
        /// </summary>
        private ICallServiceDecorator _callServiceDecorator = CallServiceDecorator.Undecorated;
        private IUniquenessCheckService _uniquenessCheckService;
        private INumeratorsAppliedVerificationService _numeratorsAppliedVerificationService;
        private ITaskTypesService _taskTypesService;
        /// <summary>
        /// Captured before LocalCacheConnectionPatcher runs, so a credentials value it assigns
        /// through ref reaches the inner context but not this field, which GetConnectionCredentials
        /// and GetConnectionString read.
        /// </summary>
        private ConnectionCredentials _connectionCredentials;
        private ILocalCacheCleaner _localCacheCleaner;
        private AutomationServiceProvider _automationServiceProvider;
        
        /// <summary>
        /// Handlers are stored in _initialized rather than a plain delegate field, and are invoked
        /// through its Raise call.
        /// </summary>
        public event EventHandler Initialized
        {
            add { _initialized.Add(value); }
            remove { _initialized.Remove(value); }
        }

        /// <summary>
        /// Returns the existing instance when there is one and ignores the argument:
        /// CreateInstance(1) followed by CreateInstance(2) yields the object built with license
        /// type 1 until Dispose clears Instance.
        /// </summary>
        public static ContextWrapper CreateInstance(int licenseType)
        {
            return Instance ?? (Instance = new ContextWrapper(licenseType));
        }

        public static ContextWrapper Instance { get; private set; }

        /// <summary>
        /// When call recording is on, the recording file is named from the current local time to
        /// the second with a .pilotrec extension and placed in the local application folder.
        /// </summary>
        private ContextWrapper(int licenseType)
        {
            _licenseType = licenseType;
            _context = new Context(_licenseType);

            if (CmdArgs.RecordCalls)
            {
                string fileName = string.Format("{0:yyyy-MM--dd-HH-mm-ss}.pilotrec", DateTime.Now);
                string pathName = Path.Combine(SpecialDirectoryProvider.LocalApplicationFolder, fileName);
                _callServiceDecorator = new CallRecorderDecorator(pathName);
            }
        }

        /// <summary>
        /// Tears down any previous session, then builds a new inner context synchronously; the
        /// repository and dependent services are created later, in the callback passed to
        /// _context.Build, so they are null or placeholders until Initialized is raised.
        /// </summary>
        public void BuildContext(ConnectionCredentials credentials, IExceptionListener exInvoker, ConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher, IDatabaseListener databaseListener, LocalStorage.ILicenseInfoListener licenseInfoListener, ITrayController trayController,
            ClientFeatures clientFeatures, IEventAggregator eventAggregator, IExtensionsService extensionsService, IDialogService dialogService, string localCachePath,
            Action onBuildCompleted, IChunkSizeStrategy chunkSizeStrategy, Connection.IConnectionSettingsStore connectionSettingsStore, ILocalCacheCleaner localCacheCleaner,
            bool compressTraffic)
        {
            // Cleared first so ConnectionStateChanged does not open the messages provider of a
            // context that is being torn down.
            IsInitialized = false;
            // Disposes the previous repository and context and unhooks the connection handler
            // before any field is overwritten.
            Clear();
            _localCacheCleaner = localCacheCleaner;
            _localCachePath = localCachePath;
            _extensionsService = extensionsService;

            _connectionCredentials = credentials;
            Logger.Info("Set cred dbname - " + credentials.DatabaseName);
            // The cache directory must exist before DatabaseSettingsKeeper and the inner context
            // use localCachePath.
            if (!Directory.Exists(_localCachePath))
            {
                Logger.Info("direct is exist");
                DirectoryHelper.CreateDirectory(_localCachePath, true);
                Logger.Info("direct created");
                
            }

            _connectionListener = connectionListener;

            // Fresh aggregators mean listeners from the previous session are dropped; only
            // exInvoker and the RemoteChangeErrorListener are registered up front.
            _exceptionListenerAggregator = new ExceptionListenerAggregator();
            _exceptionListenerAggregator.AddListener(exInvoker);

            _dataProviderListenerAggregator = new DataProviderListenerAggregator();
            RegisterDataProviderListener(new RemoteChangeErrorListener(dispatcher));
            _messagesProviderListenerAggregator = new MessagesProviderListenerAggregator();

            // A new Context is needed because Clear disposed the old one.
            _context = new Context(_licenseType);
            Logger.Info("context inint");
            _clientFeatures = clientFeatures;
            IDatabaseResolver databaseResolver = new DatabaseSettingsKeeper(localCachePath);
            Logger.Info("Context databaseResolver inint");
            IRemoteDatabaseIdResolverFactory remoteDatabaseIdResolverFactory = RemoteDatabaseIdResolverFactory.Instance;


            // The patcher may replace any of the three values through ref; whatever it leaves in
            // these locals is what the inner context is built with.
            LocalCacheConnectionPatcher.PatchIfNeeded(ref credentials, ref databaseResolver, ref remoteDatabaseIdResolverFactory); 
            // The sync state provider reports through the same data provider aggregator that the
            // repository joins later.
            _syncStateProvider = new SyncStateProviderThreadSafe(new SyncStateProvider(_dataProviderListenerAggregator));
            // Activity types are gathered from two assemblies and merged into one array for the
            // external activity type service.
            var externalActivityTypeService = new ExternalActivityTypeService(new AutomationTypesResolver(typeof(CreateWorkflowSignatureRequests).Assembly).Resolve()
                .Concat(new AutomationTypesResolver(typeof(ContextWrapper).Assembly).Resolve()).ToArray()); // the desktop library's activities too
            // A lambda rather than a stored value, so the file storage is read from whichever
            // inner context is current when it is called.
            var fileStorageFactory = new Func<IFileStorage>(() => GetFileStorage());
            var extensionsActivityService = new ExtensionsActivityService(_extensionsService, fileStorageFactory);
            // Passes the static Instance, so BuildContext must be called on an object created
            // through CreateInstance.
            var documentSignerFactory = new DocumentSignerFactory(Instance, dispatcher, dialogService, exInvoker);
            _automationServiceProvider = new AutomationServiceProvider();
            _automationServiceProvider.RegisterService<IExternalActivityTypeService>(externalActivityTypeService);
            _automationServiceProvider.RegisterService<IDocumentSignerFactory>(documentSignerFactory);
            _automationServiceProvider.RegisterService<IAutomationLogger>(GetAutomationLogger());
            _automationServiceProvider.RegisterService<IExtensionsActivityService>(extensionsActivityService);
            _automationServiceProvider.RegisterService<IActivityRegistryService>(new ActivityRegistryService());
            _automationServiceProvider.RegisterService(dialogService);
            _automationServiceProvider.RegisterService(dispatcher);
            Logger.Info("IContextThreadDispatcher created");

            // The callback receives whether the session is online and is marshalled onto the
            // dispatcher, so all repository setup below runs on that thread.
            _context.Build(connectionListener, credentials, remoteDatabaseIdResolverFactory, databaseResolver,
                licenseInfoListener, _exceptionListenerAggregator, databaseListener, _dataProviderListenerAggregator,
                _messagesProviderListenerAggregator, trayController, _syncStateProvider,
                isOnline => dispatcher.BeginInvoke(() =>
                {
                    Logger.Info("context build start");
                    // If the inner context did not initialize, neither Initialized nor
                    // onBuildCompleted fires and IsInitialized stays false.
                    if (!_context.IsInitialized)
                        return;

                    var lockNotificator = new LockNotificator(eventAggregator);
                    RegisterDataProviderListener(lockNotificator);

                    // Built here because it needs the file storage of the context that has just
                    // finished building.
                    _changeProcessor = new SdkChangeProcessor(extensionsService, _context.FileStorage, dispatcher);
                    var priorityQueue = new VirtualFileSystem.PrioritizedQueue(exInvoker, new ProjectFiles.VirtualDriveThreadProfiler());
                    var dispatcherAdapter = new VirtualFileSystem.Utils.ContextThreadDispatcherAdapter(priorityQueue);

                    var repository = new ProjectionsRepository.ProjectionsRepository(
                        _context.DataProvider,
                        dispatcher,
                        _syncStateProvider,
                        _context.MessagesProvider,
                        _changeProcessor,
                        _context.SubscriptionManager,
                        priorityQueue,
                        dispatcherAdapter);
                    Logger.Info("ProjRep inint");
                    _repository = repository;
                    _settingsProvider = new SettingsProvider(_repository, dispatcher);
                    // The repository receives data provider events directly, while messages events
                    // reach it through a wrapper that dispatches them.
                    RegisterDataProviderListener(repository);
                    RegisterMessagesProviderListener(new DispatchingMessagesProviderListener(dispatcher, repository));
                    // When offline, the messages provider stays closed until
                    // ConnectionStateChanged sees the Online state.
                    if (isOnline) _context.MessagesProvider.Open();

                    // Clear removes this subscription before the next build, so the handler is
                    // attached once per session.
                    connectionListener.ConnectionStateChanged += ConnectionStateChanged;

                    // The repository is initialized before IsInitialized turns true, so
                    // ConnectionStateChanged never opens messages for an uninitialized repository.
                    _repository.Initialize();
                    IsInitialized = true;

                    // These are created before Initialized is raised, so its handlers see these
                    // services and the real available-for-me provider.
                    _uniquenessCheckService = new UniquenessCheckService(_repository, dispatcher, connectionListener);
                    _numeratorsAppliedVerificationService = new NumeratorsAppliedVerificationService(this, dispatcher, connectionListener);
                    _taskTypesService = new RepositoryTaskTypesService(_repository, dispatcher);
                    _availableForMeProvider = new AvailableForMeProvider();
                    _initialized.Raise(this, EventArgs.Empty);

                    // Runs after all Initialized handlers have returned.
                    onBuildCompleted();
                    Logger.Info("context build finish");
                }),
                chunkSizeStrategy, _automationServiceProvider, connectionSettingsStore, _localCacheCleaner, _callServiceDecorator, new ExtensionsReloader(),
                compressTraffic);

            // Built synchronously from the possibly patched credentials' database name, so the
            // sorting service exists before the build callback runs.
            var storage = new NodeSortingStorage(credentials.DatabaseName);

            _sortingService = new NodeSortingService(storage);
        }

        /// <summary>
        /// Returns null before the first build callback, and after Clear still returns the disposed
        /// repository until the callback assigns the new one.
        /// </summary>
        public IProjectionsRepository GetRepository()
        {
            return _repository;
        }

        public ISettingsProvider GetSettingsProvider()
        {
            return _settingsProvider;
        }

        public AutomationServiceProvider GetAutomationServiceProvider()
        {
            return _automationServiceProvider;
        }

        /// <summary>
        /// Created on first request and kept across rebuilds.
        /// </summary>
        public INavigationProvider GetNavigationProvider()
        {
            return _navigationProvider ?? (_navigationProvider = new Services.NavigationProvider(this));
        }


        public string GetLocalCachePath()
        {
            return _localCachePath;
        }

        public IUniquenessCheckService UniquenessCheckService
        {
            get { return _uniquenessCheckService; }
        }

        public INumeratorsAppliedVerificationService NumeratorsAppliedVerificationService
        {
            get { return _numeratorsAppliedVerificationService; }
        }

        public IMessagesProvider GetMessagesProvider()
        {
            return _context.MessagesProvider;
        }

        public ITaskTypesService TaskTypesService
        {
            get { return _taskTypesService; }
        }

        public IAvailableForMeProvider GetAvailableForMeProvider()
        {
            return _availableForMeProvider;
        }

        public ILocalCacheCleaner GetLocalCacheCleanQueue()
        {
            return _localCacheCleaner;
        }
        
        
        public ClientFeatures GetClientFeatures()
        {
            return _clientFeatures;
        }

        public ISyncStateProvider GetSyncStateProvider()
        {
            return _syncStateProvider;
        }

        public IExtensionsService GetExtensionsService()
        {
            return _extensionsService;
        }

        public IChangeProcessor GetChangeProcessor()
        {
            return _changeProcessor;
        }

        /// <summary>
        /// Each call returns a new wrapper over the listener from the last BuildContext; the
        /// returned object is disposable.
        /// </summary>
        public IDisposableConnectionListener GetConnectionListener(IContextThreadDispatcher dispatcher)
        {
            return new DispatchingConnectionListener(dispatcher, _connectionListener);
        }

        /// <summary>
        /// Adds to the current aggregator only; a later BuildContext replaces it, so listeners must
        /// register again for the new session.
        /// </summary>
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

        public IFileLoadOperationFactory GetFileLoadOperationFactory()
        {
            return _context.FileLoadOperationFactory;
        }

        public INodeSortingService SortingService
        {
            get { return _sortingService; }
        }

        public bool IsInitialized { get; private set; }

        public IFileStorage GetFileStorage()
        {
            return _context.FileStorage;
        }

        public string GetArchiveFolder()
        {
            return _context.ArchiveFolder;
        }

        public IDataProvider GetDataProvider()
        {
            return _context.DataProvider;
        }

        public ISubscriptionManager GetSubscriptionManager()
        {
            return _context.SubscriptionManager;
        }

        public IRemoteLicense GetRemoteLicense()
        {
            return _context.RemoteLicense;
        }

        public void RegisterExceptionListener(IExceptionListener listener)
        {
            _exceptionListenerAggregator.AddListener(listener);
        }

        public void UnregisterExceptionListener(IExceptionListener listener)
        {
            _exceptionListenerAggregator.RemoveListener(listener);
        }

        /// <summary>
        /// Resetting Instance lets a later CreateInstance construct a fresh object.
        /// </summary>
        public void Dispose()
        {
            Clear();
            _callServiceDecorator.Dispose();
            Instance = null;
        }

        internal void BreakConnection()
        {
            _context.BreakConnection();
        }

        /// <summary>
        /// Returns immediately; the restart runs on a pool thread, and any exception is logged and
        /// passed to the exception listeners instead of reaching the caller.
        /// </summary>
        internal void RestartRemoteStorage()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _context.Restart();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    _exceptionListenerAggregator.HandleError(ex);
                }
            });
        }

        /// <summary>
        /// Same pattern as RestartRemoteStorage: the restore runs on a pool thread and failures go
        /// to the log and the exception listeners.
        /// </summary>
        internal void RestoreConnectionAsync()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _context.RestoreConnection();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    _exceptionListenerAggregator.HandleError(ex);
                }
            });
        }

        public void ForceOffline()
        {
            _context.ForceOffline();
        }

        /// <summary>
        /// Explicit implementation, so the wrapper can be handed out as an exception listener that
        /// forwards to every registered listener.
        /// </summary>
        bool IExceptionListener.HandleError(Exception ex)
        {
            return _exceptionListenerAggregator.HandleError(ex);
        }

        /// <summary>
        /// Reopens the messages provider on each transition to Online, but only after the
        /// repository has been initialized for the current session.
        /// </summary>
        private void ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.State == ConnectionState.Online && IsInitialized)
            {
                _context.MessagesProvider.Open();
            }
        }

        /// <summary>
        /// A dedicated log4net logger is used when automation logging is enabled on the command
        /// line; otherwise the adapter is used.
        /// </summary>
        private IAutomationLogger GetAutomationLogger()
        {
            return CommandLineArgs.LogAutomation ? 
                new AutomationLogger(log4net.LogManager.GetLogger("AutomationLog")) :
                new AutomationLoggerAdapter();
        }

        /// <summary>
        /// A new wrapper is created on every call around the credentials stored by BuildContext.
        /// </summary>
        public IConnectionCredentials GetConnectionCredentials()
        {
            return new ConnectionCredentialsWrapper(_connectionCredentials);
        }

        public Uri GetConnectionString()
        {
            return _connectionCredentials.ServerUrl;
        }

        /// <summary>
        /// The repository is null before the first build callback, hence the null check; fields are
        /// not reset here, so getters keep returning the old objects until the next build replaces
        /// them.
        /// </summary>
        private void Clear()
        {
            _repository?.Dispose();
            _context.Dispose();
            if (_connectionListener != null)
            {
                _connectionListener.ConnectionStateChanged -= ConnectionStateChanged;
            }
        }
    }
}
