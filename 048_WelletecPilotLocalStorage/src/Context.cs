/*
 * Builds and owns one client session against a Pilot server with its local caches. Build checks
 * the dependencies, creates the HTTP client and the ClientApi, and starts a remote database id
 * resolver that receives this instance as its listener. Connected is the IRemoteConnectionListener
 * callback that receives the database info. Under _initializationLock it creates the remote
 * storage, upload queues, local and file storage, data provider and message builders in dependency
 * order, starts them, and then reports initialization. Dispose takes the same lock and tears the
 * parts down, so Connected and Dispose never overlap, and a Connected that arrives after Dispose
 * does nothing.
 */
using System;
using System.IO;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Indexing;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Messages;
using log4net;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    public class Context : IFileLoadOperationFactory, IDisposable, IRemoteConnectionListener
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(Context));

        /// <summary>
        /// The four Nullable* wrappers exist from construction, so references to them can be handed
        /// out (FileStorage, queues, connections) before Connected assigns their Instance. The
        /// download connection feeds FileStorage and the upload connection feeds
        /// ChangesetUploadQueue.
        /// </summary>
        private readonly NullableFileArchiveApi _downloadConnection = new NullableFileArchiveApi();
        private readonly NullableFileArchiveApi _uploadConnection = new NullableFileArchiveApi();
        private readonly NullableFileStorage _fileStorage = new NullableFileStorage();
        private readonly NullableSettingsUploadQueue _settingsUploadQueue = new NullableSettingsUploadQueue();
        /// <summary>
        /// Registered with the ClientApi in Connected, and given the remote storage wrapper and
        /// then the remote messages builder as listeners.
        /// </summary>
        private readonly ConnectionLostListenerAggregator _connectionLostListenerAggregator = new ConnectionLostListenerAggregator();
        /// <summary>
        /// Replaced with a new instance in Connected, so a caller that read SubscriptionManager
        /// earlier keeps the instance created here.
        /// </summary>
        private ISubscriptionManager _subscriptionManager = new SubscriptionManager();

        private readonly int _licenseType;

        private RemoteStorageWrapper _remoteStorageWrapper;
        private IDataProviderWrapper _dataProviderWrapper;
        private IDatabaseListener _databaseListener;
        private IConnectionListenerInvoker _connectionListener;
        private ConnectionCredentials _credentials;
        private IRemoteDatabaseIdResolver _remoteDatabaseIdResolver;
        private IDatabaseResolver _databaseResolver;
        private ILicenseInfoListener _licenseInfoListener;
        private IExceptionListener _exceptionListener;
        private IDataProviderListener _dataProviderListener;
        private ISyncListener _syncListener;
        private ISyncStateProvider _syncStateProvider;
        private Action<bool> _initialized;
        private int _remoteStorageReconnectTimeout;
        /// <summary>
        /// Serializes Connected, Dispose and the DataProvider and MessagesProvider getters. Monitor
        /// locks are re-entrant, so callbacks that Connected runs on its own thread can still use
        /// those getters.
        /// </summary>
        private readonly object _initializationLock = new object();
        private IChunkSizeStrategy _chunkSizeStrategy;
        private IMessagesProviderBuilder _messagesProviderBuilder;
        private IMessagesProviderListener _messagesProviderListener;
        private IExtensionsReloader _extensionsReloader;
        private IAutomationServiceProvider _automationServiceProvider;
        private ILocalCacheCleaner _localFilesCleaner;
        private IChangesetUploadQueue _changesetUploadQueue;
        private MessagesStorageConnector _messagesStorageConnector;
        private RemoteMessagesBuilder _remoteMessagesBuilder;
        private ClientApi _clientApi;
        private bool _isDisposed;
        private LocalStorage _localStorage;

        /// <summary>
        /// The licence type is only stored here and is handed to ClientApi in Build.
        /// </summary>
        public Context(int licenseType)
        {
            _licenseType = licenseType;
        }

        /// <summary>
        /// Must be called at most once. A second call finds _clientApi set and throws.
        /// licenseInfoListener, syncStateProvider, automationServiceProvider and localFilesCleaner
        /// may be null, and all other listeners are required. The reconnect timeout, 5000 by
        /// default, goes to both the id resolver and the remote storage wrapper.
        /// </summary>
        public void Build(IConnectionListenerInvoker connectionListener, ConnectionCredentials credentials, IRemoteDatabaseIdResolverFactory remoteDatabaseIdResolverFactory,
            IDatabaseResolver databaseResolver, ILicenseInfoListener licenseInfoListener, IExceptionListener exceptionListener, IDatabaseListener databaseListener,
            IDataProviderListener dataProviderListener, IMessagesProviderListener messagesProviderListener, ISyncListener syncListener, ISyncStateProvider syncStateProvider,
            Action<bool> initialized, IChunkSizeStrategy chunkSizeStrategy, IAutomationServiceProvider automationServiceProvider, IConnectionSettingsStore connectionSettingsStore,
            ILocalCacheCleaner localFilesCleaner, ICallServiceDecorator callServiceDecorator, IExtensionsReloader extensionsReloader, bool compressTraffic, int remoteStorageReconnectTimeout = 5000, string identity = null)
        {
            if (_clientApi != null) throw new TypeInitializationException(typeof(Context).FullName, new Exception());
            if (connectionSettingsStore == null) throw new ArgumentNullException(nameof(connectionSettingsStore));
            _initialized = initialized ?? throw new ArgumentNullException(nameof(initialized));
            _databaseListener = databaseListener ?? throw new ArgumentNullException(nameof(databaseListener));
            _credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));
            _databaseResolver = databaseResolver ?? throw new ArgumentNullException(nameof(databaseResolver));
            _licenseInfoListener = licenseInfoListener;
            _exceptionListener = exceptionListener ?? throw new ArgumentNullException(nameof(exceptionListener));
            _dataProviderListener = dataProviderListener ?? throw new ArgumentNullException(nameof(dataProviderListener));
            _syncListener = syncListener ?? throw new ArgumentNullException(nameof(syncListener));
            _syncStateProvider = syncStateProvider;
            _chunkSizeStrategy = chunkSizeStrategy ?? throw new ArgumentNullException(nameof(chunkSizeStrategy));
            _messagesProviderListener = messagesProviderListener ?? throw new ArgumentNullException(nameof(messagesProviderListener));
            _extensionsReloader = extensionsReloader ?? throw new ArgumentNullException(nameof(extensionsReloader));
            _automationServiceProvider = automationServiceProvider;
            _localFilesCleaner = localFilesCleaner;


            // The connection string and proxy both come from the credentials, and compressTraffic
            // is passed straight to the HTTP client.
            var pilotClient = new HttpPilotClient(_credentials.GetConnectionString(), callServiceDecorator, _credentials.GetConnectionProxy(), compressTraffic);
            pilotClient.AcceptConnectionSettingsStore(connectionSettingsStore);

            _clientApi = new ClientApi(pilotClient, credentials, _connectionListener, _licenseType, identity);

            _remoteStorageReconnectTimeout = remoteStorageReconnectTimeout;
            // Passing this makes Context the listener, whose Connected completes the setup once
            // the database is known.
            _remoteDatabaseIdResolver = remoteDatabaseIdResolverFactory.Create(credentials, this, connectionListener, exceptionListener, databaseResolver, connectionSettingsStore, _remoteStorageReconnectTimeout);
            _remoteDatabaseIdResolver.Start();
        }

        public void Dispose()
        {
            // Unlocked check as a fast path. The flag is checked again inside the lock, because a
            // Connected or another Dispose may have been holding it.
            if (_isDisposed) return;
            lock (_initializationLock)
            {
                if (_isDisposed) return;

                if (_remoteStorageWrapper != null)
                {
                    _remoteStorageWrapper.ConnectionListener = null;
                    _remoteStorageWrapper.Stop();
                    Logger.Info("RemoteStorage stop.");
                }

                // Every part is null-conditional because Connected may never have run or may have
                // failed partway. Queues stop before the data provider and local storage are
                // disposed, and the ClientApi they all use is disposed last.
                _remoteDatabaseIdResolver?.Stop();
                _changesetUploadQueue?.Stop();
                _settingsUploadQueue?.Stop();
                _messagesProviderBuilder?.Dispose();
                _dataProviderWrapper?.Dispose();
                _localStorage?.Dispose();
                _messagesStorageConnector?.Dispose();
                Logger.Info("DataProviderWrapper disp.");
                _remoteMessagesBuilder?.Stop();
                _fileStorage?.Dispose();
                _clientApi?.Dispose();

                // Set only after all teardown steps finish, and later Dispose and Connected calls
                // return on it.
                _isDisposed = true;

                Logger.Info("context disp.");
            }
        }

        /// <summary>
        /// Before Connected only the resolver exists, so only it is switched offline.
        /// </summary>
        public void ForceOffline()
        {
            _remoteDatabaseIdResolver?.ForceOffline();
            _remoteStorageWrapper?.ForceOffline();
        }

        public void BreakConnection()
        {
            _remoteStorageWrapper?.BreakConnection();
        }

        public void Restart()
        {
            _remoteStorageWrapper?.Restart();
        }

        public void RestoreConnection()
        {
            _remoteStorageWrapper?.RestoreConnection();
        }

        /// <summary>
        /// Valid only after Connected, because the wrapper is dereferenced without a null check.
        /// </summary>
        public IRemoteLicense RemoteLicense => _remoteStorageWrapper.RemoteLicense;

        public IDataProvider DataProvider
        {
            // Blocks while Connected is running. Before Connected the wrapper is null, so reading
            // this property throws.
            get { lock (_initializationLock) return _dataProviderWrapper.DataProvider; }
        }
        public ISubscriptionManager SubscriptionManager => _subscriptionManager;

        public IMessagesProvider MessagesProvider
        {
            get { lock (_initializationLock) return _messagesProviderBuilder.Provider; }
        }

        /// <summary>
        /// Context is itself the factory, so every operation it creates shares the same file
        /// storage, sync listener and chunk-size strategy.
        /// </summary>
        public IFileLoadOperationFactory FileLoadOperationFactory => this;

        public IFileStorage FileStorage => _fileStorage;

        public string ArchiveFolder { get; private set; }

        public bool IsInitialized { get; private set; }

        IFileLoadOperation IFileLoadOperationFactory.Create(INFile file)
        {
            return new FileLoadOperation(file, _fileStorage, _syncListener, _chunkSizeStrategy, 5);
        }

        public string FileStorageFileName { get; private set; }

        public string StorageFileName { get; private set; }

        public Guid DatabaseId { get; private set; }

        /// <summary>
        /// Returns without work if Dispose already ran. Any exception, including one from the
        /// callbacks, is logged and passed to the database listener, and IsInitialized then stays
        /// false if the failure came before it was set.
        /// </summary>
        public void Connected(DDatabaseInfo info, bool isOnline)
        {
            try
            {
                Logger.Info("Context connected.");


                if (_isDisposed) return;
                lock (_initializationLock)
                {
                    if (_isDisposed) return;

                    DatabaseId = info.DatabaseId;

                    // From here, a connection loss reported by ClientApi reaches every listener
                    // added to the aggregator.
                    _clientApi.RegisterConnectionLostListener(_connectionLostListenerAggregator);

                    // The same ClientApi is passed for five separate roles of the wrapper.
                    _remoteStorageWrapper = new RemoteStorageWrapper(_clientApi, _clientApi, _clientApi, _clientApi, _clientApi, _licenseInfoListener, _remoteStorageReconnectTimeout);

                    Logger.Info("RemoteStorageWrapper init.");

                    _remoteStorageWrapper.ConnectionListener = _connectionListener;
                    

                    _connectionLostListenerAggregator.AddListener(_remoteStorageWrapper);
                    
                    // From this point the file storage and the changeset upload queue reach the
                    // server through _clientApi.
                    _downloadConnection.Instance = _clientApi;
                    _uploadConnection.Instance = _clientApi;

                    // Both paths are derived from the database id, user name and person id.
                    // ArchiveFolder and the file storage folder are the directory of the main
                    // storage file.
                    StorageFileName = _databaseResolver.CreateDatabasePath(info.DatabaseId, _credentials.Username, info.Person.Id);
                    FileStorageFileName = _databaseResolver.CreateFileStorageDatabasePath(info.DatabaseId, _credentials.Username, info.Person.Id);

                    var folder = Path.GetDirectoryName(StorageFileName);

                    ArchiveFolder = folder;

                    var progressListener = new UploadProgressListener();

                    _changesetUploadQueue = new ChangesetUploadQueue(_fileStorage, _uploadConnection,
                        _remoteStorageWrapper.RemoteStorage, _exceptionListener, _chunkSizeStrategy, progressListener);
                    _settingsUploadQueue.Instance = new SettingsUploadQueue(_remoteStorageWrapper.RemoteStorage, _exceptionListener);

                    // Updating is signalled before the local database opens, and Ready follows
                    // only after the data provider has started.
                    _databaseListener.Updating();

                    try
                    {
                        // If the database cannot be opened, the error goes to the exception
                        // listener and setup continues without a local storage instance.
                        _localStorage = new LocalStorage(StorageFileName);
                    }
                    catch (DatabaseConnectionException e)
                    {
                        _exceptionListener.HandleError(e);
                    }

                    try
                    {
                        if (isOnline)
                        {
                            // The remote storage thread signs _clientApi in only once it starts
                            // (below), so the reload signs it in itself; that session ends after.
                            _clientApi.Connect();
                            _extensionsReloader.Reload(_clientApi, _localStorage);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Info(e.Message);
                    }
                    // Runs whether the client was online or offline and whether the reload
                    // succeeded. A reload failure is only logged at Info level.
                    _clientApi.Disconnect();

                    // Assigning Instance makes the FileStorage property, already given out, point
                    // at the real cached storage.
                    _fileStorage.Instance = new FileStorage(folder, _downloadConnection, _syncListener, FileStorageFileName, _chunkSizeStrategy).AsCached();

                    var invalidVersionRestorer = new InvalidVersionRestorer(_fileStorage, folder, _dataProviderListener);

                    Logger.Info("FileStorage inint.");

                    // The messages database file name is derived from the main storage file name.
                    string messagesFileName = DatabaseSettings.GetMessagesDatabaseFilename(StorageFileName);
                    _messagesStorageConnector = new MessagesStorageConnector(messagesFileName);

                    _subscriptionManager = new SubscriptionManager();

                    // Each part built so far is passed in, so this must come after the queues,
                    // file storage, local storage and message connector exist.
                    _dataProviderWrapper = new DataProviderWrapper(_localStorage, _remoteStorageWrapper.RemoteStorage, 
                        StorageFileName, _changesetUploadQueue, _settingsUploadQueue, invalidVersionRestorer, _syncStateProvider,
                        _automationServiceProvider, new RemoteObjectLoader(_clientApi), progressListener, _fileStorage, _subscriptionManager, _localFilesCleaner, _messagesStorageConnector.IndexingMessageStorageReader);

                    Logger.Info("DateProviderWrapper init.");

                    // Remote storage events are routed to the data provider before the remote
                    // storage is started below, so no early event goes unrouted.
                    _remoteStorageWrapper.RemoteStorageListener = _dataProviderWrapper.RemoteStorageListener;
                    _dataProviderWrapper.Start();
                    _databaseListener.Ready();

                    // Messages found by search are sorted newest first by server date.
                    var sortFactory = new SimpleFieldsSortFactory(new[]
                    {
                        new DSortDefinition {Ascending = false, FieldName = "DMessage.ServerDate"}
                    });

                    _remoteMessagesBuilder = new RemoteMessagesBuilder(_clientApi, _clientApi, _exceptionListener);
                    _messagesProviderBuilder = new MessagesProviderBuilder(
                        _messagesStorageConnector.MessageStorage, info.Person, _remoteMessagesBuilder.RemoteMessages, _exceptionListener, _messagesProviderListener,
                        _dataProviderWrapper.RemoteStorageListener, new MessageSearch(_dataProviderWrapper.MessageSearchIndex, sortFactory.Create()), _dataProviderWrapper.LocalSearchIndexUpdater);

                    // Adding the builder to the aggregator inserts it ahead of the remote storage
                    // wrapper in the notification order.
                    _remoteMessagesBuilder.SetRemoteListener(_messagesProviderBuilder.Listener);
                    _connectionLostListenerAggregator.AddListener(_remoteMessagesBuilder);

                    _dataProviderWrapper.DataProviderListener = _dataProviderListener;
                    _dataProviderWrapper.ExceptionListener = _exceptionListener;
                    progressListener.DataProviderListener = _dataProviderListener;

                    // The exception listener is attached before Start, so errors raised during
                    // start-up are reported.
                    _remoteStorageWrapper.ExceptionListener = _exceptionListener;
                    _remoteStorageWrapper.Start();
                    // The licence the server consumed for this client goes to the licence listener
                    // (the desktop client's about dialog and licence strips).
                    _remoteStorageWrapper.RemoteStorage.LoadLicenseInformation();

                    _dataProviderWrapper.DataProvider.UpdateDatabaseInfo(info);

                    // Set before the initialized callback, so code in that callback sees the
                    // context as ready.
                    IsInitialized = true;

                    _databaseResolver.Initialized(_credentials.ServerUrl.ToString(), info.DatabaseId, _credentials.PersonUrl.ToString(), info.Person.Id);

                    // Called while the lock is still held, so other threads reading DataProvider
                    // or MessagesProvider wait until the message builders below have started.
                    _initialized(isOnline);
                    _remoteMessagesBuilder.Start();
                    _messagesProviderBuilder.Start();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Context.Connected", e);
                _databaseListener.Error(e);
            }
        }
    }
}
