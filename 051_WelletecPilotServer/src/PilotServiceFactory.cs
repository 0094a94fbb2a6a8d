/*
 * Builds and owns the server's service graph as a process-wide single instance. The constructor
 * chooses one of two sets of components, depending on whether the configuration is a
 * ServerConfigurationScale, which uses the Redis cluster manager and the config database
 * connector, or a plain DatabasesConfiguration. IntiAsync must run before the instance is used: it
 * initializes the configuration stores and then builds the authentication, database, notification
 * and pipe components on top of them. CreateHttpServer and the getters hand these shared objects
 * to the hosting code. Dispose tears everything down and clears the single instance, so the next
 * GetInstanceAsync call builds a new one.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Welletec.Pilot.Common;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.AdminJournal;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.WindowsOs;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.License;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.ServerNotifications;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.DataClasses;
using log4net;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Transport;
using System.Threading.Tasks;
using System.IO;

namespace Welletec.Pilot.Server;

public class PilotServiceFactory : IDisposable
{
    /// <summary>
    /// Key name passed to every LicenseHolderFactory.Create call in GetLicenseHolder.
    /// </summary>
    private const string INITIAL_LICENSE_KEY = "pilot-license";

    private readonly IDatabasesConfiguration _configuration;
    private readonly IServerUpdater _serverUpdater;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IPipeAdminServer _pipeAdminServer;
    private readonly IRedisClusterManagerHolder _redisClusterManagerHolder;
    /// <summary>
    /// Set only by GetInstanceAsync after initialization succeeds, and cleared by Dispose.
    /// </summary>
    private static PilotServiceFactory _instance;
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
    private readonly MetricsEventsInvoker _metricsEventsInvoker = new();
    private readonly ServerApiFactoryRegistry _serverApiFactoryRegistry = new();
    private readonly IAdminJournal _adminJournal;
    private readonly PersonNotificationDispatcher _personNotificationDispatcher;
    private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
    private readonly IServerAdminConfiguration _serverAdminConfiguration;
    private readonly ILdapConfiguration _ldapConfiguration;
    private readonly IADAttributesMappingManager _adAttributesMappingManager;
    private readonly IServerPortsConfiguration _serverPortsConfiguration;

    public static async Task<PilotServiceFactory> GetInstanceAsync(
        IServerUpdater serverUpdater,
        IPipeAdminServer pipeAdminServer,
        IDatabasesConfiguration configuration,
        IRedisClusterManagerHolder redisClusterManagerHolder,
        IReservationSettingsDb reservationSettingsDb,
        IFileSystemProvider fileSystemProvider,
        RedisConnectionListenerWrapper redisConnectionListener)
    {
        // Once an instance exists, the arguments of later calls are ignored and the cached
        // instance is returned.
        if (_instance is null)
        {
            var factory = new PilotServiceFactory(
                configuration,
                redisClusterManagerHolder,
                reservationSettingsDb,
                serverUpdater,
                pipeAdminServer,
                fileSystemProvider,
                redisConnectionListener);

            await factory.IntiAsync();
            // The instance is stored only after IntiAsync completes, so a failed initialization
            // leaves _instance null and the next call tries again from scratch.
            _instance = factory;
        }

        return _instance;
    }

    internal PilotServiceFactory(
        IDatabasesConfiguration configuration,
        IRedisClusterManagerHolder redisClusterManagerHolder,
        IReservationSettingsDb reservationSettingsDb,
        IServerUpdater serverUpdater,
        IPipeAdminServer pipeAdminServer,
        IFileSystemProvider fileSystemProvider,
        RedisConnectionListenerWrapper redisConnectionListener)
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
        // The storage factory reads the configuration's AreParallelChangesDisabled flag once, at
        // construction.
        _storageFactory = new ServerStorageFactory(configuration.AreParallelChangesDisabled);
        _notificationDispatcherCallback = new NotificationDispatcherCallback();
        _personNotificationDispatcher = new PersonNotificationDispatcher();
        _databaseLogicFactory = new DatabaseLogicFactory(_configuration);
        _fileArchiveOperationsPool = new FileArchiveOperationsPool();
        _serverPortsConfiguration = new ServerPortsConfiguration(_configuration.Configuration.ServerParamaters);

        // GetLicenseHolder reads _redisClusterManagerHolder and _reservationSettingsConnector, so
        // both must be assigned before the LicenseConnectionPool is created in either branch.
        if (_configuration is ServerConfigurationScale serverConfigurationScale)
        {
            _reservationSettingsConnector =
                new ReservationSettingsConnectorThreadSafeScale(reservationSettingsDb, _redisClusterManagerHolder.RedisClusterManager);
            var reservationRuleResolver =
                new ReservationRuleResolver(_reservationSettingsConnector);
            _licenseConnectionsPool =
                new LicenseConnectionPool(GetLicenseHolder(_configuration), reservationRuleResolver, _adminCallbackPool);
            // Only the scale branch wires the license pool to the Redis cluster for session
            // release commands.
            _licenseConnectionsPool.AddSessionReleaseCommandListener(_redisClusterManagerHolder.RedisClusterManager);
            _redisConsumedLicenseActualizer = new RedisConsumedLicenseActualizer(_redisClusterManagerHolder.RedisClusterManager);
            _serverAdminConfiguration = new ServerAdminConfigurationPg(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
            _ldapConfiguration = new LdapConfigurationPg(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
            _adAttributesMappingManager = new ADAttributesMappingManagerPg(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
            _urlHandlerConfiguration = new UrlHandlerConfigurationScale(_configuration, _redisClusterManagerHolder.RedisClusterManager, _configuration.ConfigDbConnector);
            _adminJournal = new AdminJournalPg(serverConfigurationScale.ConfigDbConnector.GetConfigDatabasePgConnectionString());
            // The Redis license-change listener exists only when the license is not read from
            // files, which is why Dispose disposes it through a null-conditional call.
            if (!_configuration.UseLicenseFile)
                _redisLicenseChangedListener = new RedisLicenseChangedListener(_licenseConnectionsPool, serverConfigurationScale.ConfigDbConnector, _redisClusterManagerHolder.RedisClusterManager);
        }
        else if (_configuration is DatabasesConfiguration databasesConfiguration)
        {
            _reservationSettingsConnector = new ReservationSettingsConnectorThreadSafe(reservationSettingsDb);
            var reservationRuleResolver = new ReservationRuleResolver(_reservationSettingsConnector);
            _licenseConnectionsPool =
                new LicenseConnectionPool(GetLicenseHolder(_configuration), reservationRuleResolver, _adminCallbackPool);
            _serverAdminConfiguration = new ServerAdminConfiguration(_configuration);
            _ldapConfiguration = new LdapConfiguration(_configuration);
            _adAttributesMappingManager = new ADAttributesMappingManager(_configuration);
            _urlHandlerConfiguration = new Config.UrlHandlerConfiguration(_configuration);
            _adminJournal = new AdminJournal.AdminJournal(databasesConfiguration.GetAdminJournalPath());
        }
        else
        {
            // Any other configuration type fails construction, so neither GetInstanceAsync nor the
            // caller ever sees a half-built factory.
            throw new NotSupportedException($"Configuration type '{_configuration.GetType().Name}' is not supported.");
        }
    }

    public async Task IntiAsync()
    {
        // The configuration stores are initialized first, because LdapAuth, WindowsAuth,
        // DomainProvider and ServerAdminManager are all built from them below.
        await _reservationSettingsConnector.InitializeAsync();
        await _serverAdminConfiguration.InitializeAsync();
        await _ldapConfiguration.InitializeAsync();
        await _adAttributesMappingManager.InitializeAsync();
        await _urlHandlerConfiguration.InitializeAsync();
        await _adminJournal.InitializeAsync();
        _ldapAuth = new LdapAuth(_ldapConfiguration);

        // Windows authentication is available only on Windows; elsewhere a WindowsAuthNotSupported
        // object fills the same slot.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            _windowsAuth = new WindowsAuth(_adAttributesMappingManager);
        }
        else
        {
            _windowsAuth = new WindowsAuthNotSupported();
        }
        var clusterNotificationClasses =
            new NotificationClasses(_callbackPool, _adminCallbackPool, _rulesCollection, _redisConnectionListener);
        var domainProvider = new DomainProvider(_ldapConfiguration, _ldapAuth, _adAttributesMappingManager);
        // The database manager gets clusterNotificationClasses before its Notifier is set, because
        // the PersonNotifierRegistry assigned a few lines below itself needs the database manager.
        _databaseManager = new DatabaseManager(
            _configuration,
            _listeners,
            domainProvider,
            new ServerNotificationsService(_notificationDispatcherCallback),
            _metricsEventsInvoker,
            _serverApiFactoryRegistry,
            _storageFactory,
            _redisClusterManagerHolder?.RedisClusterManager,
            clusterNotificationClasses,
            null);

        _messageCallbackPool = new MessageCallbackPoolWrapper(new MessageCallbackPool(), _databaseManager);

        var personNotifierRegistry = new PersonNotifierRegistry(_databaseLogicFactory, _databaseManager);
        // Completes the cycle between the notification classes and the notifier registry.
        clusterNotificationClasses.Notifier = personNotifierRegistry;
        _serverAdminManager =
            new ServerAdminManager(_serverAdminConfiguration, domainProvider, _ldapAuth, _windowsAuth, _ldapConfiguration, _adAttributesMappingManager, _adminJournal, _urlHandlerConfiguration);
        _messageCallbackPool = new MessageCallbackPoolWrapper(new MessageCallbackPool(), _databaseManager);
        _longRunningProcesses =
            new BackupLongRunningProcesses(_databaseManager, _configuration, _fileArchiveOperationsPool,
                _storageFactory);
        _databaseAdministratorManager =
            new DatabaseAdministratorManager(_databaseManager, _configuration, _longRunningProcesses);
        // Both the database manager and the pipe controller get the Redis cluster manager or null,
        // depending on whether a holder was supplied.
        _pipeServer = new PipeCommandController(_longRunningProcesses, _pipeAdminServer, _databaseManager,
            _configuration, _redisClusterManagerHolder?.RedisClusterManager, null);

        // The dispatchers were created in the constructor and get their dependencies only now,
        // once the database manager exists.
        _notificationDispatcherCallback.Init(_callbackPool, _databaseManager);
        _personNotificationDispatcher.Init(personNotifierRegistry, _databaseManager);
        // All listeners are subscribed before the database manager is initialized; event
        // processing starts only afterwards, so events are not handled before every subscriber is
        // in place.
        _listeners.Subscribe(new DatabaseListenerAdapter(_adminCallbackPool));
        _listeners.Subscribe(_databaseManager);
        _listeners.Subscribe(_messageCallbackPool);

        await _databaseManager.InitializeAsync();

        _listeners.StartProcessing();
    }

    public void Dispose()
    {
        // Clearing the static instance first lets a later GetInstanceAsync build a fresh factory.
        _instance = null;
        ((IDisposable)_adAttributesMappingManager).Dispose();
        _serverAdminConfiguration.Dispose();
        _ldapConfiguration.Dispose();
        _urlHandlerConfiguration.Dispose();
        _fileArchiveOperationsPool.StopAll();
        // Blocks the calling thread until the asynchronous disposal has finished.
        _personNotificationDispatcher.DisposeAsync().GetAwaiter().GetResult();
        _databaseManager.Dispose();
        _callbackPool.Stop(true, false);
        _adminCallbackPool.Stop(true, false);
        ((IDisposable)_adminJournal).Dispose();
        _pipeServer.Dispose();
        _longRunningProcesses.Dispose();
        _listeners.Dispose();
        _messageCallbackPool.Dispose();
        ((IDisposable)_redisLicenseChangedListener)?.Dispose();
        _redisConsumedLicenseActualizer?.Dispose();
        _reservationSettingsConnector.Dispose();
        _storageFactory.Dispose();
        _redisClusterManagerHolder?.Dispose();
        _configuration.Dispose();
    }

    /// <summary>
    /// Each call creates a new server object over the same shared components.
    /// </summary>
    public HttpPilotServer CreateHttpServer()
    {
        return new HttpPilotServer(_databaseManager, _databaseLogicFactory, _notificationDispatcherCallback,
            _personNotificationDispatcher, _windowsAuth, _adminCallbackPool,
            _databaseAdministratorManager, _reservationSettingsConnector,
            _serverAdminManager, _licenseConnectionsPool, _ldapAuth, _messageCallbackPool, _serverUpdater,
            _fileSystemProvider, _rulesCollection, _fileArchiveOperationsPool,
            _configuration, _storageFactory, _metricsEventsInvoker, _serverApiFactoryRegistry,
            _urlHandlerConfiguration, _redisClusterManagerHolder?.RedisClusterManager);
    }

    public string GetHttpServerUrl()
    {
        if (_serverPortsConfiguration.HttpProtocolPort == 0)
            return null;
        return $"http://+:{_serverPortsConfiguration.HttpProtocolPort}";
    }

    public string GetHttpsServerUrl()
    {
        // Same rule as GetHttpServerUrl, for the HTTPS port.
        if (_serverPortsConfiguration.HttpsProtocolPort == 0)
            return null;
        return $"https://+:{_serverPortsConfiguration.HttpsProtocolPort}";
    }

    public IPipeCommandController GetPipeServer()
    {
        return _pipeServer;
    }

    /// <summary>
    /// Called from the constructor. With a Redis holder and no license files, licenses come from
    /// the config database; otherwise they come from files in the license folder.
    /// </summary>
    private ILicenseHolder GetLicenseHolder(IDatabasesConfiguration configuration)
    {
        if (_redisClusterManagerHolder != null && !configuration.UseLicenseFile)
        {
            // A null result from the connector is treated like an empty list.
            var license = configuration.ConfigDbConnector.ReadLicenseConfig() ?? new List<(string, string)>();
            // With no stored licenses, the holder is created from the Redis cluster manager and
            // the key alone.
            if (!license.Any())
                return LicenseHolderFactory.Create(_redisClusterManagerHolder.RedisClusterManager, INITIAL_LICENSE_KEY);

            var licenses = new List<(Stream, string)>();
            var writers = new List<StreamWriter>();
            try
            {
                foreach (var l in license)
                {
                    // Each stored license text is written into its own memory stream and paired
                    // with the second item of its tuple.
                    var stream = new MemoryStream();
                    var writer = new StreamWriter(stream);
                    writers.Add(writer);
                    writer.Write(l.Item1);
                    writer.Flush();
                    // Rewinds the stream so that the factory reads the text from its start.
                    stream.Position = 0;
                    licenses.Add((stream, l.Item2));
                }

                return LicenseHolderFactory.Create(licenses, new ReservedProvider(_reservationSettingsConnector), _redisClusterManagerHolder.RedisClusterManager, INITIAL_LICENSE_KEY);
            }
            finally
            {
                // The streams and writers are disposed as soon as Create returns, so the holder
                // has to read them during that call.
                licenses.ForEach(x => x.Item1.Dispose());
                writers.ForEach(x => x.Dispose());
            }
        }

        // Exceptions from the file branch fall back to a holder without licenses; exceptions in
        // the database branch above are not caught here.
        try
        {
            var licenseFolder = SpecialDirectoryProvider.LicenseFolder;
            // A missing license folder makes GetFiles throw, which lands in the catch below.
            var licenseFiles = Directory.GetFiles(licenseFolder);
            // An empty folder gives a holder without licenses and without Redis.
            if (!licenseFiles.Any())
                return LicenseHolderFactory.Create(null, INITIAL_LICENSE_KEY);

            var licenses = new List<(Stream, string)>();
            try
            {
                foreach (var filename in licenseFiles)
                {
                    // Each file is named by its file name without extension; if a file fails to
                    // open, the finally block still closes the ones already opened before the
                    // catch runs.
                    licenses.Add((File.OpenRead(filename), Path.GetFileNameWithoutExtension(filename)));
                }

                return LicenseHolderFactory.Create(licenses, new ReservedProvider(_reservationSettingsConnector), null, INITIAL_LICENSE_KEY);
            }
            finally
            {
                licenses.ForEach(x => x.Item1.Dispose());
            }
        }
        catch
        {
            // Any error while reading the files gives the same holder as an empty folder.
            return LicenseHolderFactory.Create(null, INITIAL_LICENSE_KEY);
        }
    }
}
