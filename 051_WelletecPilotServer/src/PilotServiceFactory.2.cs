/*
 * Builds the server's long-lived services once per process and hands them to the HTTP server and
 * the pipe controller. The constructor picks one of two sets of implementations: a
 * ServerConfigurationScale gets Redis- and Postgres-backed settings, reservations, admin journal
 * and license listeners, a plain DatabasesConfiguration gets local ones, and any other
 * configuration type throws. GetInstanceAsync runs the constructor and then IntiAsync, which
 * initializes the settings stores, builds authentication, the database manager and the admin
 * managers, subscribes the database listeners and only then starts listener processing.
 * CreateHttpServer and GetPipeServer expose objects that IntiAsync creates, so they need it to
 * have finished. Dispose stops the services and clears the cached instance, so a later
 * GetInstanceAsync builds a fresh factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.AdminJournal;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.WindowsOs;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.License;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.ServerNotifications;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Updater.Interface;
using ILicenseConfiguration = Welletec.Pilot.Server.Core.Config.ILicenseConfiguration;

namespace Welletec.Pilot.Server
{
    public class PilotServiceFactory : IDisposable
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IPipeAdminServer _pipeAdminServer;
        private readonly IDatabasesConfiguration _configuration;
        private readonly IServerUpdater _serverUpdater;
        private readonly IRedisClusterManagerHolder _redisClusterManagerHolder;

        /// <summary>
        /// Cached result of GetInstanceAsync. It is set only after IntiAsync completes, and Dispose
        /// resets it to null.
        /// </summary>
        private static PilotServiceFactory Instance;
        
        private IWindowsAuth _windowsAuth;
        private readonly RedisConnectionListenerWrapper _redisConnectionListener;
        private ILdapAuth _ldapAuth;
        private readonly CallbackPool _callbackPool;
        private MessageCallbackPoolWrapper _messageCallbackPool;
        private readonly IRedisLicenseChangedListener _redisLicenseChangedListener;
        private readonly RedisConsumedLicenseActualizer _redisConsumedLicenseActualizer;
        private readonly AdminCallbackPool _adminCallbackPool;
        private DatabaseAdministratorManager _databaseAdministratorManager;
        private readonly LicenseConnectionPool _licenseConnectionsPool;
        private ServerAdminManager _serverAdminManager;
        /// <summary>
        /// Created with the factory and shared by the DatabaseManager and every HttpPilotServer
        /// built by CreateHttpServer, so both raise events through the same invoker.
        /// </summary>
        private readonly MetricsEventsInvoker _metricsEventsInvoker = new MetricsEventsInvoker();
        private BackupLongRunningProcesses _longRunningProcesses;
        private readonly IReservationSettingsConnector _reservationSettingsConnector;
        private DatabaseManager _databaseManager;
        private readonly IRulesCollection _rulesCollection;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private PipeCommandController _pipeServer;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        private readonly DatabaseListenerList _listeners;
        private readonly NotificationDispatcherCallback _notificationDispatcherCallback;
        private readonly IServerStorageFactory _storageFactory;
        private readonly IAdminJournal _adminJournal;
        private readonly PersonNotificationDispatcher _personNotificationDispatcher;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        /// <summary>
        /// Single registry shared by the DatabaseManager and the HTTP server, created before either
        /// of them exists.
        /// </summary>
        private readonly ServerApiFactoryRegistry _serverApiFactoryRegistry = new ServerApiFactoryRegistry();
        private readonly IServerAdminConfiguration _serverAdminConfiguration;
        private readonly ILdapConfiguration _ldapConfiguration;
        private readonly IADAttributesMappingManager _adAttributesMappingManager;
        private readonly IServerPortsConfiguration _serverPortsConfiguration;


        /// <summary>
        /// Once an instance is cached, the arguments of later calls are ignored and the cached
        /// factory is returned. If IntiAsync throws, Instance stays null, so the next call
        /// constructs and initializes a new factory.
        /// </summary>
        public static async Task<PilotServiceFactory> GetInstanceAsync(IServerUpdater serverUpdater, IPipeAdminServer pipeAdminServer, IDatabasesConfiguration configuration, IRedisClusterManagerHolder redisClusterManagerHolder, IReservationSettingsDb reservationSettingsDb, IFileSystemProvider fileSystemProvider, RedisConnectionListenerWrapper redisConnectionListener)
        {
            if (Instance == null)
            {
                var factory = new PilotServiceFactory(configuration, redisClusterManagerHolder, reservationSettingsDb, serverUpdater, pipeAdminServer, fileSystemProvider, redisConnectionListener);
                await factory.IntiAsync();
                // Assigned only after initialization, so callers never get a factory whose
                // IntiAsync has not finished.
                Instance = factory;
            }

            return Instance;
        }

        /// <summary>
        /// Builds everything that needs no async work. The concrete configuration type selects the
        /// implementations. The Scale check comes first, and a configuration matching neither type
        /// throws NotSupportedException.
        /// </summary>
        internal PilotServiceFactory(IDatabasesConfiguration configuration, IRedisClusterManagerHolder redisClusterManagerHolder, IReservationSettingsDb reservationSettingsDb, IServerUpdater serverUpdater, IPipeAdminServer pipeAdminServer, IFileSystemProvider fileSystemProvider, RedisConnectionListenerWrapper redisConnectionListener)
        {
            _configuration = configuration;
            _serverUpdater = serverUpdater;
            _pipeAdminServer = pipeAdminServer;
            _fileSystemProvider = fileSystemProvider;
            _redisClusterManagerHolder = redisClusterManagerHolder;
            _redisConnectionListener = redisConnectionListener;
            _rulesCollection = new RulesCollection();
            _callbackPool = new CallbackPool(_rulesCollection);
            _adminCallbackPool = new AdminCallbackPool();
            _listeners = new DatabaseListenerList();
            _storageFactory = new ServerStorageFactory(configuration.AreParallelChangesDisabled);
            _notificationDispatcherCallback = new NotificationDispatcherCallback();
            _personNotificationDispatcher = new PersonNotificationDispatcher();
            _databaseLogicFactory = new DatabaseLogicFactory(_configuration);
            _fileArchiveOperationsPool = new FileArchiveOperationsPool();
            // Port settings from the server parameters. GetHttpServerUrl and GetHttpsServerUrl
            // read them later.
            _serverPortsConfiguration = new ServerPortsConfiguration(_configuration.Configuration.ServerParamaters);

            if (_configuration is ServerConfigurationScale scale)
            {
                _reservationSettingsConnector = new ReservationSettingsConnectorThreadSafeScale(reservationSettingsDb, _redisClusterManagerHolder.RedisClusterManager);
                var reservationRuleResolver = new ReservationRuleResolver(_reservationSettingsConnector);
                // _reservationSettingsConnector has to be assigned before this call, because
                // GetLicenseHolder wraps it in a ReservedProvider when it loads licenses.
                _licenseConnectionsPool = new LicenseConnectionPool(GetLicenseHolder(_configuration), reservationRuleResolver, _adminCallbackPool);
                _licenseConnectionsPool.AddSessionReleaseCommandListener(_redisClusterManagerHolder.RedisClusterManager);
                // Exists only in the Scale branch, so Dispose reaches it through a
                // null-conditional call.
                _redisConsumedLicenseActualizer = new RedisConsumedLicenseActualizer(_redisClusterManagerHolder.RedisClusterManager);
                _serverAdminConfiguration = new ServerAdminConfigurationPg(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
                _ldapConfiguration = new LdapConfigurationPg(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
                _adAttributesMappingManager = new ADAttributesMappingManagerPg(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
                _urlHandlerConfiguration = new UrlHandlerConfigurationScale(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
                _adminJournal = new AdminJournalPg(scale.ConfigDbConnector.GetConfigDatabasePgConnectionString());
                // The license-changed listener is created only when licenses come from the config
                // database rather than from files. Otherwise the field stays null, which Dispose
                // allows for.
                if (!_configuration.UseLicenseFile)
                {
                    _redisLicenseChangedListener = new RedisLicenseChangedListener(_licenseConnectionsPool, scale.ConfigDbConnector, _redisClusterManagerHolder.RedisClusterManager);
                }
            }
            else if (_configuration is DatabasesConfiguration databasesConfiguration)
            {
                // Local branch: it uses no Redis listener and no consumed-license actualizer.
                // Settings are read from the configuration, and the journal is stored at a file
                // path.
                _reservationSettingsConnector = new ReservationSettingsConnectorThreadSafe(reservationSettingsDb);
                var reservationRuleResolver = new ReservationRuleResolver(_reservationSettingsConnector);
                // Same ordering as in the Scale branch: the connector is set before
                // GetLicenseHolder reads it.
                _licenseConnectionsPool = new LicenseConnectionPool(GetLicenseHolder(_configuration), reservationRuleResolver, _adminCallbackPool);
                _serverAdminConfiguration = new ServerAdminConfiguration(_configuration);
                _ldapConfiguration = new LdapConfiguration(_configuration);
                _adAttributesMappingManager = new ADAttributesMappingManager(_configuration);
                _urlHandlerConfiguration = new UrlHandlerConfiguration(_configuration);
                _adminJournal = new AdminJournal.AdminJournal(databasesConfiguration.GetAdminJournalPath());
            }
            else
            {
                throw new NotSupportedException($"Configuration type '{_configuration.GetType().Name}' is not supported.");
            }
        }

        /// <summary>
        /// The six settings stores are initialized first, before LdapAuth, WindowsAuth,
        /// DomainProvider and ServerAdminManager are built from them. Listener processing starts
        /// only at the very end, after every subscriber is registered and the DatabaseManager is
        /// initialized.
        /// </summary>
        public async Task IntiAsync()
        {
            await _reservationSettingsConnector.InitializeAsync();
            await _serverAdminConfiguration.InitializeAsync();
            await _ldapConfiguration.InitializeAsync();
            await _adAttributesMappingManager.InitializeAsync();
            await _urlHandlerConfiguration.InitializeAsync();
            await _adminJournal.InitializeAsync();

            _ldapAuth = new LdapAuth(_ldapConfiguration);

            // On platforms other than Windows, WindowsAuthNotSupported is used, so consumers
            // always receive a non-null IWindowsAuth.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                _windowsAuth = new WindowsAuth(_adAttributesMappingManager);
            }
            else
            {
                _windowsAuth = new WindowsAuthNotSupported();
            }

            // NotificationClasses is created without a notifier because the notifier registry
            // needs the DatabaseManager, which in turn takes notificationClasses.
            var notificationClasses = new NotificationClasses(_callbackPool, _adminCallbackPool, _rulesCollection, _redisConnectionListener);

            var domainProvider = new DomainProvider(_ldapConfiguration, _ldapAuth, _adAttributesMappingManager);

            // When no Redis holder was supplied, the null-conditional passes a null cluster
            // manager.
            _databaseManager = new DatabaseManager(_configuration, _listeners, domainProvider, new ServerNotificationsService(_notificationDispatcherCallback), _metricsEventsInvoker, _serverApiFactoryRegistry, _storageFactory, _redisClusterManagerHolder?.RedisClusterManager, notificationClasses);
            _messageCallbackPool = new MessageCallbackPoolWrapper(new MessageCallbackPool(), _databaseManager);
            var personNotifierRegistry = new PersonNotifierRegistry(_databaseLogicFactory, _databaseManager);

            // Closes the loop started above: the notifier is attached only after the
            // DatabaseManager it depends on exists.
            notificationClasses.Notifier = personNotifierRegistry;

            _serverAdminManager = new ServerAdminManager(_serverAdminConfiguration, domainProvider, _ldapAuth, _windowsAuth, _ldapConfiguration, _adAttributesMappingManager, _adminJournal, _urlHandlerConfiguration);

            _messageCallbackPool = new MessageCallbackPoolWrapper(new MessageCallbackPool(), _databaseManager);

            // The backup processes, the administrator manager and the pipe controller below are
            // built in this order, each over the objects created before it.
            _longRunningProcesses = new BackupLongRunningProcesses(_databaseManager, _configuration, _fileArchiveOperationsPool, _storageFactory);

            _databaseAdministratorManager = new DatabaseAdministratorManager(_databaseManager, _configuration, _longRunningProcesses);

            _pipeServer = new PipeCommandController(_longRunningProcesses, _pipeAdminServer, _databaseManager, _configuration, _redisClusterManagerHolder?.RedisClusterManager);

            // The dispatchers were constructed empty in the constructor and get their
            // collaborators here, once the DatabaseManager exists.
            _notificationDispatcherCallback.Init(_callbackPool, _databaseManager);
            _personNotificationDispatcher.Init(personNotifierRegistry, _databaseManager);
            // Subscribes the admin callback pool (through an adapter), the DatabaseManager and the
            // message callback pool, in that order, before the manager initializes and before
            // processing starts.
            _listeners.Subscribe(new DatabaseListenerAdapter(_adminCallbackPool));
            _listeners.Subscribe(_databaseManager);
            _listeners.Subscribe(_messageCallbackPool);
            await _databaseManager.InitializeAsync();
            _listeners.StartProcessing();
        }

        /// <summary>
        /// Clears the cached instance first, then disposes the settings stores. In-flight archive
        /// operations and the person notification dispatcher are stopped before the DatabaseManager
        /// is disposed. The Redis cluster holder and the configuration are disposed last, after the
        /// components built on them.
        /// </summary>
        public void Dispose()
        {
            Instance = null;

            _adAttributesMappingManager.Dispose();
            _serverAdminConfiguration.Dispose();
            _ldapConfiguration.Dispose();
            _urlHandlerConfiguration.Dispose();

            _fileArchiveOperationsPool.StopAll();
            // Dispose is synchronous, so the async disposal is waited on in place.
            _personNotificationDispatcher.DisposeAsync().GetAwaiter().GetResult();
            _databaseManager.Dispose();
            _callbackPool.Stop(true, false);
            _adminCallbackPool.Stop(true, false);
            _adminJournal.Dispose();
            _pipeServer.Dispose();
            _longRunningProcesses.Dispose();
            _listeners.Dispose();
            _messageCallbackPool.Dispose();
            // Null-conditional calls because these two objects are created only in the Scale
            // branch, and only under its conditions.
            _redisLicenseChangedListener?.Dispose();
            _redisConsumedLicenseActualizer?.Dispose();
            _reservationSettingsConnector.Dispose();
            _storageFactory.Dispose();
            // The holder can be null here. GetLicenseHolder and the DatabaseManager also allow for
            // a missing holder.
            _redisClusterManagerHolder?.Dispose();
            _configuration.Dispose();
        }

        /// <summary>
        /// Each call builds a new HttpPilotServer over the same shared services. It relies on
        /// IntiAsync having set the database manager, the admin managers, the auth objects and the
        /// message pool.
        /// </summary>
        public HttpPilotServer CreateHttpServer()
        {
            return new HttpPilotServer(_databaseManager,
                _databaseLogicFactory,
                _notificationDispatcherCallback,
                _personNotificationDispatcher,
                _windowsAuth,
                _adminCallbackPool,
                _databaseAdministratorManager,
                _reservationSettingsConnector,
                _serverAdminManager,
                _licenseConnectionsPool,
                _ldapAuth,
                _messageCallbackPool,
                _serverUpdater,
                _fileSystemProvider,
                _rulesCollection,
                _fileArchiveOperationsPool,
                _configuration,
                _storageFactory,
                _metricsEventsInvoker,
                _serverApiFactoryRegistry,
                _urlHandlerConfiguration,
                _redisClusterManagerHolder?.RedisClusterManager);
        }

        public string GetHttpServerUrl()
        {
            if (_serverPortsConfiguration.HttpProtocolPort == 0)
            {
                return null;
            }

            return $"http://+:{_serverPortsConfiguration.HttpProtocolPort}";
        }

        public string GetHttpsServerUrl()
        {
            if (_serverPortsConfiguration.HttpsProtocolPort == 0)
            {
                return null;
            }

            return $"https://+:{_serverPortsConfiguration.HttpsProtocolPort}";
        }

        /// <summary>
        /// Returns the controller created in IntiAsync, which is null until that method has run.
        /// </summary>
        public IPipeCommandController GetPipeServer()
        {
            return _pipeServer;
        }

        /// <summary>
        /// Licenses come from the config database when a Redis holder exists and UseLicenseFile is
        /// false, and from the license folder otherwise. In both paths, the streams passed to
        /// LicenseHolderFactory.Create are disposed in a finally block right after it returns, so
        /// Create must read them before returning.
        /// </summary>
        private ILicenseHolder GetLicenseHolder(IDatabasesConfiguration configuration)
        {
            if (_redisClusterManagerHolder != null && !configuration.UseLicenseFile)
            {
                // A null result becomes an empty collection, so an empty database and a missing
                // license config both take the next branch.
                var licenses = configuration.ConfigDbConnector.ReadLicenseConfig() ?? [];
                if (!licenses.Any())
                {
                    // With no stored licenses, the holder is bound only to the cluster manager.
                    return LicenseHolderFactory.Create(_redisClusterManagerHolder.RedisClusterManager, "pilot-license");
                }

                var streams = new List<(Stream, string)>();
                var streamWriters = new List<StreamWriter>();
                
                try
                {
                    foreach (var license in licenses)
                    {
                        var memoryStream = new MemoryStream();
                        var writer = new StreamWriter(memoryStream);
                        streamWriters.Add(writer);
                        writer.Write(license.Item1);
                        // Flushing moves the buffered text into the MemoryStream. Rewinding to 0
                        // then lets Create read from the first byte; left at the end, the stream
                        // would read as empty.
                        writer.Flush();
                        memoryStream.Position = 0;
                        // Each entry pairs the license text stream with its stored name (Item2).
                        streams.Add((memoryStream, license.Item2));
                    }

                    return LicenseHolderFactory.Create(streams, new ReservedProvider(_reservationSettingsConnector), _redisClusterManagerHolder.RedisClusterManager, "pilot-license");
                }
                finally
                {
                    streams.ForEach(x => x.Item1.Dispose());
                    streamWriters.ForEach(x => x.Dispose());
                }
            }
            else
            {
                // The catch covers a missing or unreadable folder or file, and a failing Create
                // too. Any of these yields a holder with no streams instead of an exception.
                try
                {
                    var licenseFiles = Directory.GetFiles(SpecialDirectoryProvider.LicenseFolder);
                    if (!licenseFiles.Any())
                    {
                        return LicenseHolderFactory.Create(null, "pilot-license");
                    }

                    var streams = new List<(Stream, string)>();
                    try
                    {
                        foreach (var licenseFile in licenseFiles)
                        {
                            // The name is the file name without its extension; for example,
                            // "main.lic" becomes "main". If OpenRead throws partway through, the
                            // finally block still closes the files already opened.
                            streams.Add((File.OpenRead(licenseFile), Path.GetFileNameWithoutExtension(licenseFile)));
                        }

                        // File mode passes no cluster manager, even when a Redis holder exists.
                        return LicenseHolderFactory.Create(streams, new ReservedProvider(_reservationSettingsConnector), null, "pilot-license");
                    }
                    finally
                    {
                        streams.ForEach(x => x.Item1.Dispose());
                    }
                }
                catch (Exception)
                {
                    return LicenseHolderFactory.Create(null, "pilot-license");
                }
            }
        }
    }
}
