/*
 * Hosts the HTTP transport for the pilot server: it builds a `TransportServer`, hands it this
 * instance, and, for every session the transport opens, creates an `HttpServerConnection` that
 * shares the same service objects. Unsent callback data from a closed session is kept here under
 * the session token, so that a restored session with the same token can pick it up again.
 * Connection counts are passed on to the metrics events. The constructor wires the transport to
 * Redis events and to license session-release commands. `Start` and `Stop` are then called around
 * the serving period, and `Dispose` releases the subscription, the transport and the stored
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Enums;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.Transport;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.Server.Host
{
    public class HttpPilotServer : ISessionRegistry, IBulkCallbackProvider, IDisposable
    {
        private readonly IServerStorageFactory _serverStorageFactory;
        private readonly IDatabaseManager _databaseManager;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly ICallbackPool _callbackPool;
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IWindowsAuth _windowsAuth;
        private readonly IDatabaseAdministratorManager _databaseAdministratorManager;
        private readonly IReservationSettingsConnector _reservationConnector;
        private readonly IServerAdminManager _adminManager;
        private readonly IAdminCallbackPool _adminCallbackPool;
        private readonly ILicenseConnectionPool _licenseConnectionPool;
        private readonly ILdapAuth _ldapAuth;
        private readonly IMessageCallbackPool _messageCallbackPool;
        private readonly IServerUpdater _serverUpdater;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IRulesCollection _rules;
        private readonly TransportServer _server;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        /// <summary>
        /// Owned by this instance and created with it, so it is only released in `Dispose`; it
        /// holds unsent data between `CloseCallback` and `RestoreCallback`.
        /// </summary>
        private readonly CallbackStorage _callbacks = new CallbackStorage();
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly IServerApiFactory _serverApiFactory;
        /// <summary>
        /// Stays null when no Redis cluster manager is supplied, which is why `Dispose` uses a
        /// null-conditional call on it.
        /// </summary>
        private readonly IDisposable _subscription;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        private readonly IRedisClusterManager _redisClusterManager;

        public HttpPilotServer(IDatabaseManager databaseManager, IDatabaseLogicFactory databaseLogicFactory, ICallbackPool callbackPool, IPersonNotifierRegistry notifier, IWindowsAuth windowsAuth, 
            IAdminCallbackPool adminCallbackPool, IDatabaseAdministratorManager databaseAdministratorManager, IReservationSettingsConnector reservationConnector, IServerAdminManager adminManager, 
            ILicenseConnectionPool licenseConnectionPool, ILdapAuth ldapAuth, IMessageCallbackPool messageCallbackPool, IServerUpdater serverUpdater, IFileSystemProvider fileSystemProvider, 
            IRulesCollection rulesCollection, IFileArchiveOperationsPool faOpsPool, IDatabasesConfiguration databasesConfiguration, IServerStorageFactory serverStorageFactory, 
            IMetricsEventsInvoker metricsEvents, IServerApiFactory serverApiFactory, IUrlHandlerConfiguration urlHandlerConfiguration, IRedisClusterManager redisClusterManager)
        {
            _serverStorageFactory = serverStorageFactory;
            _databaseManager = databaseManager;
            _databaseLogicFactory = databaseLogicFactory;
            _callbackPool = callbackPool;
            _notifier = notifier;
            _windowsAuth = windowsAuth;
            _databaseAdministratorManager = databaseAdministratorManager;
            _reservationConnector = reservationConnector;
            _adminManager = adminManager;
            _adminCallbackPool = adminCallbackPool;
            _licenseConnectionPool = licenseConnectionPool;
            _ldapAuth = ldapAuth;
            _messageCallbackPool = messageCallbackPool;
            _serverUpdater = serverUpdater;
            _fileSystemProvider = fileSystemProvider;
            // Passes this instance into the transport, and reads the real-IP header name from the
            // databases configuration, so `databasesConfiguration` must not be null here.
            _server = new TransportServer(this, 60000, 120000, databasesConfiguration.RealIpHeaderName);
            _redisClusterManager = redisClusterManager;
            // If `redisClusterManager` is null, the cast yields null and `?.` skips the
            // subscription. A non-null object that does not implement `IRedisEventsManager` makes
            // the cast throw `InvalidCastException`.
            _subscription = ((IRedisEventsManager)_redisClusterManager)?.Subscribe(_server);
            // The license pool is used without a null check, so it must be supplied; the transport
            // server is registered with it as the listener.
            _licenseConnectionPool.AddSessionReleaseCommandListener(_server);
            _rules = rulesCollection;
            _fileArchiveOperationsPool = faOpsPool;
            _databasesConfiguration = databasesConfiguration;
            _metricsEvents = metricsEvents;
            _serverApiFactory = serverApiFactory;
            _urlHandlerConfiguration = urlHandlerConfiguration;
        }

        /// <summary>
        /// Explicit interface implementation, so the callback pool is reachable only through an
        /// `IBulkCallbackProvider` reference and not as a public member of this class.
        /// </summary>
        INotificationServiceRegistry IBulkCallbackProvider.CallbackPool => _callbackPool;

        public IDatabaseManager DatabaseManager => _databaseManager;

        public IMetricsEvents MetricsEvents => _metricsEvents;

        public void Dispose()
        {
            // The Redis subscription that feeds the transport is ended before the transport is
            // disposed, and the stored callbacks go last.
            _subscription?.Dispose();
            _server.Dispose();
            _callbacks.Dispose();
        }

        public void Start(IEnumerable<string> urls)
        {
            _server.Start(urls);
        }

        public void Stop()
        {
            _server.Stop();
        }

        /// <summary>
        /// Every call builds a new connection object. Only the callback, marshalling factory,
        /// endpoint and session id differ per session; all other arguments are the same shared
        /// instances held in the fields.
        /// </summary>
        public ISession NewSession(ISessionCallback callback, IMarshallingFactory marshallingFactory, IPEndPoint endPoint, Guid sessionId)
        {
            return new HttpServerConnection(_databaseManager, _callbackPool, _notifier, _windowsAuth, callback, _adminCallbackPool, _databaseAdministratorManager, _reservationConnector,
                _adminManager, _licenseConnectionPool, marshallingFactory, _ldapAuth, endPoint, _messageCallbackPool, _databaseLogicFactory, _serverUpdater, _fileSystemProvider,
                _rules, _fileArchiveOperationsPool, _databasesConfiguration, _metricsEvents, sessionId, _serverStorageFactory, _serverApiFactory, _urlHandlerConfiguration,
                _redisClusterManager);
        }

        public async System.Threading.Tasks.Task CloseSessionAsync(ISession session)
        {
            // Only `HttpServerConnection` sessions are disposed here; any other `ISession` is
            // ignored and the returned task completes at once.
            if (session is HttpServerConnection connection)
                await connection.DisposeAsync();
        }
        /// <summary>
        /// Saves callback when session is closed
        /// </summary>
        /// <param name="session">The closed session</param>
        /// <param name="unsentData">Array of unsent data</param>
        public void CloseCallback(ISession session, byte[][] unsentData)
        {
            // The session token is the key, so `RestoreCallback` must be called with a session
            // carrying the same token to get this data back.
            _callbacks.Enqueue(session.Token, unsentData);
        }

        /// <summary>
        /// Saved callback when session is restored
        /// </summary>
        /// <param name="session">The closed session</param>
        /// <returns>Unsent callback data</returns>
        public byte[][] RestoreCallback(ISession session)
        {
            // Looks up the data stored by `CloseCallback` for this session's token.
            return _callbacks.Dequeue(session.Token);
        }

        public void NotifySessionCount(int count)
        {
            // Forwards the count as is to the metrics events; no counting is done here.
            _metricsEvents.RaiseConnectionCountChanged(count);
        }
    }
}
