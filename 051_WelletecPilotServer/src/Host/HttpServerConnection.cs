/*
 * Holds one client session of the HTTP host. Incoming calls pass through the unmarshaller, which
 * authorizes them against a bearer token and resolves interface names into API objects through
 * GetImplementation. Each API getter builds its object once, using a double-checked lock on
 * _locker, and often wraps it in logging or authorization-check decorators. Disposable raw objects
 * are recorded in _toDispose for DisposeAsync. The authentication object is central: most APIs
 * receive _authApi, and Token reads through a weak reference to it. Token-gated getters therefore
 * throw UnauthorizedAccessException until authentication has produced a token, and several getters
 * read _authApi directly, relying on it having been created by an earlier call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClaimsIdentityConnector;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Auth;
using Welletec.Pilot.Server.Auth.SelfSignedCertificatesManagement;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Server.FileStorage;
using Welletec.Pilot.Server.Info;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Plugins;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.Script;
using Welletec.Pilot.Server.Search;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.Server.Transport;
using Welletec.Pilot.Server.Update;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.Server.Utils.Diagnostics;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Updater.Interface;
using log4net;
using Welletec.Pilot.Server.Utils.Serialization;
using Welletec.Pilot.Server.Backup;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Server.ExternalTasks;

namespace Welletec.Pilot.Server.Host
{
    class HttpServerConnection : ISession, IImplementationFactory
    {
        private readonly IDatabaseManager _databaseManager;
        private readonly ICallbackPool _callbackPool;
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IWindowsAuth _windowsAuth;
        private readonly ISessionCallback _callback;
        private readonly IDatabaseAdministratorManager _databaseAdministratorManager;
        private readonly IReservationSettingsConnector _reservationConnector;
        private readonly IServerAdminManager _adminManager;
        private readonly IAdminCallbackPool _adminCallbackPool;
        private readonly ILicenseConnectionPool _licenseConnectionPool;
        private readonly IPEndPoint _endPoint;
        private readonly ILdapAuth _ldapAuth;
        private readonly IGetService _marshaller;
        private readonly IUnmarshaller _unmarshaller;

        /// <summary>
        /// Lazily created per-session API objects, each built once by its matching getter and then
        /// reused for the life of the session.
        /// </summary>
        private IServerAsyncApi _serverApi;
        private IServerCommandApi _serverCommandApi;
        private IAdminObject _adminObject;
        private IFileArchiveAsyncApi _fileArchiveApi;
        private IServerUpdateApi _serverUpdateApi;
        private IAdminServerUpdateApi _adminServerUpdateApi;
        private IAuthenticationObject _authApi;
        private IEventsApi _eventsApi;
        private IUserActionJournalApi _userActionJournalApi;
        private IExternalTasksAsyncApi _externalTasksAsyncApi;
        private IServerInfo _infoApi;
        /// <summary>
        /// Weak references to the undecorated objects, kept apart from the logger wrappers stored
        /// in _serverApi and _authApi.
        /// </summary>
        private Welletec.Pilot.Core.WeakReference<ServerObject> _serverObjectWeak;
        private Welletec.Pilot.Core.WeakReference<AuthenticationObject> _authObjectWeak;
        private IMessagesAsyncApi _messagesApi;

        /// <summary>
        /// Raw objects created during the session that need asynchronous disposal. Only some
        /// getters add to it, and GetImplementation adds disposable plugin APIs.
        /// </summary>
        private readonly List<IAsyncDisposable> _toDispose = new List<IAsyncDisposable>();
        /// <summary>
        /// Guards every lazy creation below; Monitor locks are reentrant, so a getter may call
        /// GetAuthApi while holding it.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Serializes DisposeAsync calls, so two disposals cannot walk the list at the same time.
        /// </summary>
        private readonly SemaphoreSlim _asyncLocker = new SemaphoreSlim(1, 1);
        private readonly IMessageCallbackPool _messageCallbackPool;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IServerUpdater _serverUpdater;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly Guid _sessionId;
        private readonly IRulesCollection _rulesCollection;
        private readonly IServerStorageFactory _serverStorageFactory;
        private readonly IServerApiFactory _serverApiFactory;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        private readonly IRedisClusterManager _redisClusterManager;

        public HttpServerConnection(IDatabaseManager databaseManager,
            ICallbackPool callbackPool,
            IPersonNotifierRegistry notifier,
            IWindowsAuth windowsAuth,
            ISessionCallback callback,
            IAdminCallbackPool adminCallbackPool,
            IDatabaseAdministratorManager databaseAdministratorManager,
            IReservationSettingsConnector reservationConnector,
            IServerAdminManager adminManager,
            ILicenseConnectionPool licenseConnectionPool,
            IMarshallingFactory marshallingFactory,
            ILdapAuth ldapAuth,
            IPEndPoint endPoint,
            IMessageCallbackPool messageCallbackPool,
            IDatabaseLogicFactory databaseLogicFactory,
            IServerUpdater serverUpdater,
            IFileSystemProvider fileSystemProvider,
            IRulesCollection rules,
            IFileArchiveOperationsPool faOpsPool,
            IDatabasesConfiguration databasesConfiguration,
            IMetricsEventsInvoker metricsEvents,
            Guid sessionId,
            IServerStorageFactory serverStorageFactory,
            IServerApiFactory serverApiFactory,
            IUrlHandlerConfiguration urlHandlerConfiguration,
            IRedisClusterManager redisClusterManager)
        {
            _serverStorageFactory = serverStorageFactory;
            _serverApiFactory = serverApiFactory;
            _databaseManager = databaseManager;
            _callbackPool = callbackPool;
            _notifier = notifier;
            _windowsAuth = windowsAuth;
            _callback = callback;
            _databaseAdministratorManager = databaseAdministratorManager;
            _reservationConnector = reservationConnector;
            _adminManager = adminManager;
            _adminCallbackPool = adminCallbackPool;
            _licenseConnectionPool = licenseConnectionPool;
            _endPoint = endPoint;
            _ldapAuth = ldapAuth;
            _messageCallbackPool = messageCallbackPool;
            _databaseLogicFactory = databaseLogicFactory;
            _serverUpdater = serverUpdater;
            _fileSystemProvider = fileSystemProvider;
            // Outgoing callback proxies are sent through SessionCallbackAdapter, which pushes
            // serialized data to this session's callback.
            _marshaller = marshallingFactory.GetMarshaller(new SessionCallbackAdapter(callback));
            // The unmarshaller uses this object as its IImplementationFactory, so incoming calls
            // are resolved through GetImplementation.
            _unmarshaller = marshallingFactory.GetUnmarshaller(this);
            _rulesCollection = rules;
            _fileArchiveOperationsPool = faOpsPool;
            _databasesConfiguration = databasesConfiguration;
            _metricsEvents = metricsEvents;
            _sessionId = sessionId;
            _urlHandlerConfiguration =  urlHandlerConfiguration;
            _redisClusterManager = redisClusterManager;
        }

        public async ValueTask DisposeAsync()
        {
            await _asyncLocker.WaitAsync();
            try
            {
                // The loop works on a snapshot of the list. Each failure is logged, and the
                // remaining objects are still disposed.
                foreach (var disposable in _toDispose.ToList())
                {
                    try
                    {
                        await disposable.DisposeAsync();
                    }
                    catch (Exception e)
                    {
                        LogManager.GetLogger(typeof(HttpServerConnection)).Error($"failed to dispose {disposable.GetType().Name}", e);
                    }
                }
            }
            finally
            {
                _asyncLocker.Release();
            }
        }

        public Task<object> CallAsync(ICallData request, string bearerToken)
        {
            // AuthorizeCallAsync is handed to the unmarshaller as the per-method authorization
            // hook, bound to this request's bearer token.
            return _unmarshaller.CallAsync(request, m => AuthorizeCallAsync(m, bearerToken));
        }

        private async Task AuthorizeCallAsync(CachedMethodInfo method, string bearerToken)
        {
            // Methods marked AllowUnauthorizedCall skip the check. Any other method creates the
            // auth object if needed and has it accept the bearer token before dispatch.
            if (method.AllowUnauthorizedCall)
                return;
            var auth = GetAuthApi();
            await auth.AcceptBearerAsync(bearerToken);
        }

        public string GetServerInfo()
        {
            // The server info object needs no token, so this works before login.
            var api = GetServerInfoApi();
            return api.GetServerInfo();
        }

        public HtmlOrUrl GetUrls(string url)
        {
            var api = GetServerInfoApi();
            return api.GetUrls(url);
        }

        public string Token
        {
            get
            {
                // Empty when no auth object has been created yet or its target is no longer alive.
                // The token-gated getters treat an empty token as unauthenticated.
                if (_authObjectWeak is not null && _authObjectWeak.IsAlive)
                    return _authObjectWeak.Target.Token;
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps an interface name to the object that serves it, creating the object on first use.
        /// Each synchronous name is served by a SyncSurrogateImplementation over the same async
        /// instance, registered under the async interface name. That way the sync and async clients
        /// share one object and one set of callbacks.
        /// </summary>
        public IImplementation GetImplementation(string interfaceName)
        {

            if (interfaceName == nameof(IServerAsyncApi))
                return new Implementation(GetServerAsyncApi(), interfaceName);

            if (interfaceName == nameof(IServerApi))
                return new SyncSurrogateImplementation(GetServerAsyncApi(), nameof(IServerAsyncApi));

            if (interfaceName == nameof(IServerAdminAsyncApi))
                return new Implementation(GetServerAdminApi(), interfaceName);

            // The admin API needs an adapter between the sync and async shapes, and is registered
            // under its own surrogate name.
            if (interfaceName == nameof(IServerAdminApi))
                return new SyncSurrogateImplementation(new ServerAdminApiSyncAsyncAdapter(GetServerAdminApi()), "IServerAdminApiSyncSurrogate");


            if (interfaceName == nameof(IFileArchiveAsyncApi))
                return new Implementation(GetFileArchiveAsyncApi(), interfaceName);

            if (interfaceName == nameof(IFileArchiveApi))
                return new SyncSurrogateImplementation(GetFileArchiveAsyncApi(), nameof(IFileArchiveAsyncApi));

            if (interfaceName == nameof(IServerUpdateApi))
                return new Implementation(GetServerUpdateApi(), interfaceName);

            if (interfaceName == nameof(IAdminServerUpdateApi))
                return new Implementation(GetAdminServerUpdateApi(), interfaceName);

            if (interfaceName == nameof(IMessagesAsyncApi))
                return new Implementation(GetMessagesAsyncApi(), interfaceName);

            if (interfaceName == nameof(IMessagesApi))
                return new SyncSurrogateImplementation(GetMessagesAsyncApi(), nameof(IMessagesAsyncApi));

            // Both authentication interface names resolve to the same logged auth object.
            if (interfaceName == nameof(IAuthenticationApi))
                return new Implementation(GetAuthApi(), interfaceName);

            if (interfaceName == nameof(IAuthenticationAsyncApi))
                return new Implementation(GetAuthApi(), interfaceName);

            if (interfaceName == nameof(IEventsApi))
            {
                // This reads _authApi directly, so the caller must already have obtained the
                // authentication API. Only an administrator person is given the events API.
                if (!_authApi.Person.IsAdmin)
                    throw new PilotSecurityAccessDeniedException("This operation requires administrator rights. Please ensure that the service is accessed using an administrative account.");
                return new Implementation(GetEventsApi(), interfaceName);
            }

            if (interfaceName == nameof(IUserActionJournalApi))
                return new Implementation(GetUserActionJournalApi(), interfaceName);

            if (interfaceName == nameof(IServerCommandApi))
                return new Implementation(GetServerCommandApi(), interfaceName);

            if (interfaceName == nameof(IExternalTasksAsyncApi))
                return new Implementation(GetExternalTasksAsyncApi(), interfaceName);

            // Fallback for names not matched above: once a database and person are known, a fresh
            // backend and service container are built on every call. The server API factory then
            // tries to create an object for the name. These objects are not cached, and disposable
            // ones are queued for DisposeAsync.
            if (!string.IsNullOrEmpty(_authApi.DatabaseName) && _authApi.Person is not null)
            {
                var db = _databaseManager.GetDatabase(_authApi.DatabaseName);
                var backend = new DatabaseBackend(db, _authApi.Person, new FileStorageHandler(db.FileArchive));
                var serviceContainer = new ServerApiServiceContainer();
                serviceContainer.RegisterService<IModifierBackend>(backend);
                var callbackFactory = new SessionCallbackFactory(_callback);
                serviceContainer.RegisterService<ISessionCallbackFactory>(callbackFactory);
                if (_serverApiFactory.TryCreate(interfaceName, serviceContainer, out var obj))
                {
                    if (obj is IDisposable interfaceObj)
                        _toDispose.Add(new AsyncDisposable(interfaceObj));
                    return new Implementation(obj, interfaceName);
                }
            }

            // Thrown when no built-in interface matches and the factory cannot create one, or when
            // no database or person is set yet.
            throw new NotImplementedException(interfaceName);
        }

        private IAuthenticationObject GetAuthApi()
        {
            // First check without the lock keeps the common path cheap, and the second check
            // inside stops two threads from both creating the object.
            if (_authApi is null)
            {
                lock (_locker)
                {
                    if (_authApi is null)
                    {
                        // The final argument tells the auth object whether a Redis cluster manager
                        // is present.
                        var rawAuthApi = new AuthenticationObject(_databaseManager, _adminManager, _windowsAuth, _ldapAuth,_licenseConnectionPool, _databaseLogicFactory, _metricsEvents, _endPoint, _sessionId, _databasesConfiguration.Configuration.IgnoreUserActionsLogging, _redisClusterManager is not null);
                        // The raw object is queued for disposal, while callers receive the logging
                        // decorator around it.
                        _toDispose.Add(rawAuthApi);
                        var api = new AuthenticationApiLogger(rawAuthApi, LogManager.GetLogger(typeof(AuthenticationObject)));
                        // The weak reference lets Token read the raw object's token. _authApi is
                        // assigned last, after this reference is in place.
                        _authObjectWeak = new Welletec.Pilot.Core.WeakReference<AuthenticationObject>(rawAuthApi);
                        _authApi = api;
                    }
                }
            }
            return _authApi;
        }

        private IEventsApi GetEventsApi()
        {
            if (_eventsApi is null)
            {
                lock (_locker)
                {
                    if (_eventsApi is null)
                    {
                        // The events callback is a marshalled proxy that sends events back over
                        // this session.
                        var callback = _marshaller.Get<IEventsCallback>();
                        // Uses _authApi directly, so the auth object must already exist, which the
                        // admin check in GetImplementation also requires.
                        var rawApi = new EventsApiObject(_databaseManager, callback, _authApi, _databaseLogicFactory, _rulesCollection);
                        _toDispose.Add(rawApi);
                        _eventsApi = rawApi;
                    }
                }
            }
            return _eventsApi;
        }

        private IServerAsyncApi GetServerAsyncApi()
        {
            // Checking the token first means a non-empty token implies GetAuthApi has run, so
            // _authApi passed below is set.
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_serverApi is null)
            {
                lock (_locker)
                {
                    if (_serverApi is null)
                    {
                        var log = LogManager.GetLogger(typeof(ServerObject));
                        // The closable callback pairs the marshalled server callback proxy with
                        // the raw session callback.
                        var callback = new ClosableServerCallback(_marshaller.Get<IServerCallback>(), _callback);
                        // The wrapper carries the auth object and logger alongside the callback
                        // handed to ServerObject.
                        var callbackWrapper = new CallbackWrapper(callback, _authApi, log);

                        var rawServerApi = new ServerObject(_databaseManager, _callbackPool, _notifier, callbackWrapper, _adminCallbackPool, _authApi, _databaseLogicFactory, _rulesCollection, _metricsEvents, _databasesConfiguration.Configuration.IgnoreUserActionsLogging);

                        // The raw object is queued for disposal, while callers receive the logging
                        // decorator around it.
                        _toDispose.Add(rawServerApi);
                        var api = new ServerApiLogger(rawServerApi, log);

                        _serverObjectWeak = new Welletec.Pilot.Core.WeakReference<ServerObject>(rawServerApi);
                        _serverApi = api;
                    }
                }
            }
            return _serverApi;
        }

        private IServerCommandApi GetServerCommandApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_serverCommandApi is null)
            {
                lock (_locker)
                {
                    if (_serverCommandApi is null)
                    {
                        var callback = new ClosableServerCommandCallback(_marshaller.Get<IServerCommandCallback>(), _callback);

                        // With a Redis cluster manager configured, the Redis-backed command object
                        // is used; otherwise the plain one is.
                        var rawApi = (_redisClusterManager is null)
                            ? new ServerCommandObject(callback, _databaseManager, _authApi)
                            : new RedisServerCommandObject(callback, _databaseManager, _authApi);

                        _toDispose.Add(rawApi);

                        _serverCommandApi = rawApi;
                    }
                }
            }
            return _serverCommandApi;
        }

        private IAdminObject GetServerAdminApi()
        {
            // No token check: the admin API can be created before login, and per-call
            // authorization is left to the AdminObjectAuthChecker layer below.
            if (_adminObject is null)
            {
                lock (_locker)
                {
                    if (_adminObject is null)
                    {
                        var serverCallback = _marshaller.Get<IServerAdminCallback>();
                        var rawCallback = new AdminObject(_databaseManager,
                            _callbackPool,
                            _notifier,
                            _databaseAdministratorManager,
                            _adminManager,
                            _reservationConnector,
                            serverCallback,
                            _adminCallbackPool,
                            _licenseConnectionPool,
                            _databaseLogicFactory,
                            _fileSystemProvider,
                            GetAuthApi(),
                            _fileArchiveOperationsPool,
                            _serverStorageFactory,
                            _redisClusterManager,
                            _databasesConfiguration.Configuration.IgnoreUserActionsLogging);
                        _toDispose.Add(rawCallback);
                        // Calls flow from the logger into the auth checker and then into the raw
                        // AdminObject, so every logged call is checked first.
                        var objectAuthChecker = new AdminObjectAuthChecker(_authApi, rawCallback);
                        var objectLogger = new AdminObjectLogger(objectAuthChecker, LogManager.GetLogger(typeof(AdminObject)));

                        _adminObject = objectLogger;
                    }
                }
            }
            return _adminObject;
        }

        private IFileArchiveAsyncApi GetFileArchiveAsyncApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_fileArchiveApi is null)
            {
                lock (_locker)
                {
                    if (_fileArchiveApi is null)
                    {
                        // The file archive configuration is read once from the database manager
                        // when the object is first built.
                        var fileArchiveObject = new FileArchiveObject(_databaseManager.GetFileArchiveConfiguration(),
                            _databasesConfiguration,
                            _authApi, _databaseManager);
                        var loggedObject =
                            new FileArchiveObjectLogger(fileArchiveObject, LogManager.GetLogger(typeof(FileArchiveObject)));
                        _fileArchiveApi = loggedObject;
                    }
                }
            }
            return _fileArchiveApi;
        }

        private IMessagesAsyncApi GetMessagesAsyncApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_messagesApi is null)
            {
                lock (_locker)
                {
                    if (_messagesApi is null)
                    {
                        // The message callback proxy is obtained from the marshaller when the
                        // object is first built.
                        var callback = _marshaller.Get<IMessageCallback>();
                        var log = LogManager.GetLogger(typeof(MessagesApiObject));
                        var rawApi = new MessagesApiObject(_databaseManager, callback, _messageCallbackPool, _authApi, log);
                        // The raw object is queued for disposal, while callers receive the logging
                        // decorator around it.
                        var api = new MessagesApiLogger(rawApi, log);

                        _toDispose.Add(rawApi);

                        _messagesApi = api;
                    }
                }
            }
            return _messagesApi;
        }

        private IServerUpdateApi GetServerUpdateApi()
        {
            // No token check: the update API is available to unauthenticated sessions.
            if (_serverUpdateApi is null)
            {
                lock (_locker)
                {
                    if (_serverUpdateApi is null)
                    {
                        var callback = _marshaller.Get<IServerUpdateCallback>();
                        var serverUpdate = new ServerUpdate(callback, _serverUpdater, _licenseConnectionPool, _databaseManager);

                        var updateLogger = new ServerUpdateLogger(serverUpdate, LogManager.GetLogger(typeof(ServerUpdate)));
                        _serverUpdateApi = updateLogger;
                    }
                }
            }
            return _serverUpdateApi;
        }

        private IAdminServerUpdateApi GetAdminServerUpdateApi()
        {
            if (_adminServerUpdateApi is null)
            {
                lock (_locker)
                {
                    if (_adminServerUpdateApi is null)
                    {
                        var callback = _marshaller.Get<IAdminServerUpdateCallback>();
                        var adminServerUpdate = new AdminServerUpdate(callback, _serverUpdater);

                        // Update operations reach AdminServerUpdate only through the auth checker,
                        // which gets the auth object, creating it if needed.
                        var adminServerUpdateChecker = new AdminServerUpdateAuthChecker(GetAuthApi(), adminServerUpdate);

                        var logger = new AdminServerUpdateLogger(adminServerUpdateChecker, LogManager.GetLogger(typeof(AdminServerUpdate)));
                        _adminServerUpdateApi = logger;
                    }
                }
            }
            return _adminServerUpdateApi;
        }

        private IUserActionJournalApi GetUserActionJournalApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_userActionJournalApi is null)
            {
                lock (_locker)
                {
                    if (_userActionJournalApi is null)
                    {
                        // The journal API is built with the current auth object and queued for
                        // disposal.
                        var rawApi = new UserActionJournalApi(_databaseManager, _authApi);
                        _toDispose.Add(rawApi);
                        _userActionJournalApi = rawApi;
                    }
                }
            }
            return _userActionJournalApi;
        }

        private IServerInfo GetServerInfoApi()
        {
            if (_infoApi is null)
            {
                lock (_locker)
                {
                    if (_infoApi is null)
                    {
                        // The authentication mode is captured from configuration when this object
                        // is first built.
                        var api = new ServerInfo(_adminManager, _urlHandlerConfiguration, _databasesConfiguration.Configuration.AuthenticationMode);
                        _infoApi = api;
                    }
                }
            }
            return _infoApi;
        }

        private IExternalTasksAsyncApi GetExternalTasksAsyncApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_externalTasksAsyncApi is null)
            {
                lock (_locker)
                {
                    if (_externalTasksAsyncApi is null)
                    {
                        // The raw object receives the auth object, and callers get the logging
                        // decorator around it.
                        var rawApi = new ExternalTasksAsyncApi(_databaseManager, _authApi);
                        var log = LogManager.GetLogger(typeof(ExternalTasksAsyncApi));
                        var api = new ExternalTasksAsyncApiLogger(rawApi, log);

                        _externalTasksAsyncApi = api;
                    }
                }
            }
            return _externalTasksAsyncApi;
        }

        /// <summary>
        /// Adapts the session callback to the call-service shape the marshaller expects, so
        /// outgoing callback proxies can push data to the client.
        /// </summary>
        private class SessionCallbackAdapter : ICallService
        {
            private readonly ISessionCallback _callback;

            public SessionCallbackAdapter(ISessionCallback callback)
            {
                _callback = callback;
            }

            public Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls = false, bool preferCompressed = false, bool continueOnCapturedContext = false)
            {
                 // The call data is serialized and pushed to the client. An empty completed result
                 // is returned right away, so callers never wait for or receive a reply, and the
                 // optional flags are ignored.
                 _callback.Callback(data.GetBytes());
                 return Task.FromResult(Array.Empty<byte>());
            }
        }
    }
}
