/*
 * Runs a TransportServer and acts as its session registry, giving each new connection an
 * HttpServerConnection built from the shared services passed to the constructor. The server is
 * created in the constructor and handed to the Redis cluster manager, when there is one, and to
 * the license pool as a session-release listener. Callback data that could not be sent when a
 * session closed is kept under the session token until RestoreCallback asks for it. Callers
 * construct, then Start with the listen URLs, Stop, and finally Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.Transport;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Host
{
    public class HttpPilotServer : ISessionRegistry, IBulkCallbackProvider, IDisposable
    {        
        /// <summary>
        /// Each service field below is stored once and passed unchanged to every session built in
        /// NewSession, so all sessions share the same instances.
        /// </summary>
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
        /// <summary>
        /// Holds unsent callback data per session token between CloseCallback and RestoreCallback;
        /// it is owned here and disposed with the server.
        /// </summary>
        private readonly CallbackStorage _callbacks = new CallbackStorage();
        private readonly TransportServer _server;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly IServerApiFactory _serverApiFactory;
        private readonly IDisposable _subscription;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        private readonly IRedisClusterManager _redisClusterManager;

        public HttpPilotServer(IDatabaseManager databaseManager, IDatabaseLogicFactory databaseLogicFactory, ICallbackPool callbackPool, 
            IPersonNotifierRegistry notifier, IWindowsAuth windowsAuth, IAdminCallbackPool adminCallbackPool, 
            IDatabaseAdministratorManager databaseAdministratorManager, IReservationSettingsConnector reservationConnector, 
            IServerAdminManager adminManager, ILicenseConnectionPool licenseConnectionPool, ILdapAuth ldapAuth,
            IMessageCallbackPool messageCallbackPool, IServerUpdater serverUpdater, IFileSystemProvider fileSystemProvider,
            IRulesCollection rulesCollection, IFileArchiveOperationsPool faOpsPool, IDatabasesConfiguration databasesConfiguration,
            IServerStorageFactory serverStorageFactory, IMetricsEventsInvoker metricsEvents, IServerApiFactory serverApiFactory,
            IUrlHandlerConfiguration urlHandlerConfiguration, IRedisClusterManager redisClusterManager)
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
            // The transport gets this object as its registry, so it calls back into NewSession,
            // CloseSessionAsync and the callback methods; the two numbers and the real-IP header
            // name are passed through as given. It must exist before the next lines hand it to
            // Redis and to the license pool.
            _server = new TransportServer(this, 60000, 120000, databasesConfiguration.RealIpHeaderName);
            _redisClusterManager = redisClusterManager;
            // With no Redis cluster manager the subscription stays null, which is why Dispose uses
            // a null-conditional call on it.
            _subscription = _redisClusterManager?.Subscribe(_server);
            _licenseConnectionPool.AddSessionReleaseCommandListener(_server);
            _rules = rulesCollection;
            _fileArchiveOperationsPool = faOpsPool;
            _databasesConfiguration = databasesConfiguration;
            _metricsEvents = metricsEvents;
            _serverApiFactory = serverApiFactory;
            _urlHandlerConfiguration = urlHandlerConfiguration;
        }

        /// <summary>
        /// Explicit implementation, so the callback pool can only be reached through an
        /// IBulkCallbackProvider reference.
        /// </summary>
        INotificationServiceRegistry IBulkCallbackProvider.CallbackPool
        {
            get { return _callbackPool; }
        }

        public IDatabaseManager DatabaseManager => _databaseManager;

        public IMetricsEvents MetricsEvents => _metricsEvents;

        /// <summary>
        /// Releases the Redis subscription before the transport it was registered with, then the
        /// stored callback data.
        /// </summary>
        public void Dispose()
        {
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
        /// Builds a fresh connection on every call; the endpoint, session id, marshalling factory
        /// and callback come from the transport, everything else from this server's fields.
        /// </summary>
        public ISession NewSession(ISessionCallback callback, IMarshallingFactory marshallingFactory, IPEndPoint endPoint, Guid sessionId)
        {
            var session = new HttpServerConnection(_databaseManager, _callbackPool, _notifier, _windowsAuth, callback, _adminCallbackPool
                , _databaseAdministratorManager, _reservationConnector, _adminManager, _licenseConnectionPool, marshallingFactory, _ldapAuth, endPoint
                , _messageCallbackPool, _databaseLogicFactory, _serverUpdater, _fileSystemProvider
                        , _rules, _fileArchiveOperationsPool, _databasesConfiguration, _metricsEvents, sessionId, _serverStorageFactory, _serverApiFactory, _urlHandlerConfiguration, _redisClusterManager);
            
            return session;
        }

        public async Task CloseSessionAsync(ISession session)
        {
            // Only HttpServerConnection sessions are disposed; any other ISession is left as it
            // is.
            if (session is HttpServerConnection disposableSession)
            {
                await disposableSession.DisposeAsync();
            }
        }

        /// <summary>
        /// Unsent data is filed under the session token, so a later session carrying the same token
        /// can take it back through RestoreCallback.
        /// </summary>
        public void CloseCallback(ISession session, byte[][] unsentData)
        {
            _callbacks.Enqueue(session.Token, unsentData);
        }

        public byte[][] RestoreCallback(ISession session)
        {
            // Looks the data up by the same token used in CloseCallback.
            return _callbacks.Dequeue(session.Token);
        }

        /// <summary>
        /// Forwards the transport's live session count to the metrics events.
        /// </summary>
        public void NotifySessionCount(int count) => _metricsEvents.RaiseConnectionCountChanged(count);
    }
}
