/*
 * Serves one client session. Incoming calls go through CallAsync to the unmarshaller, which
 * authorizes the method against the bearer token and asks this object, as IImplementationFactory,
 * for the object behind an interface name. GetImplementation maps each known name to a lazily
 * created API object, and sync names are served by the matching async object. Other names go to
 * the server API factory for extensions once a database and a person are known. Each API object is
 * built at most once per session under a double-checked lock and is usually wrapped in a logger or
 * an authorization checker. Most of them share the one authentication object, which also supplies
 * the Token that gates the user-level APIs, and objects registered in _toDispose are released
 * together by DisposeAsync.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.ExternalTasks;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Server.Info;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.Server.Update;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Updater.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Transport;
using HtmlOrUrl = Welletec.Pilot.Server.Transport.HtmlOrUrl;

namespace Welletec.Pilot.Server.Host
{
    internal class HttpServerConnection : ISession, IImplementationFactory, IAsyncDisposable
    {
        /// <summary>
        /// Objects released by DisposeAsync, filled by several lazy getters and by
        /// GetImplementation for disposable extensions. Not every API object is added: the file
        /// archive, server update, admin server update, info and external tasks objects are held
        /// only in their fields.
        /// </summary>
        private readonly List<IAsyncDisposable> _toDispose = new List<IAsyncDisposable>();
        private readonly IServerStorageFactory _serverStorageFactory;
        private readonly IServerApiFactory _serverApiFactory;
        private readonly IDatabaseManager _databaseManager;
        private readonly IRulesCollection _rulesCollection;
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
        /// The fields from here on stay null until their Get method first runs. Each then holds the
        /// object handed to callers, which is often a logging or checking wrapper around the real
        /// one.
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
        /// Weak handles to the inner objects behind the logger wrappers. _authObjectWeak is what
        /// the Token property reads.
        /// </summary>
        private Welletec.Pilot.Core.WeakReference<ServerObject> _serverObjectWeak;
        private Welletec.Pilot.Core.WeakReference<AuthenticationObject> _authObjectWeak;
        private IMessagesAsyncApi _messagesApi;
        private IImportApi _importApi;
        private readonly IMessageCallbackPool _messageCallbackPool;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IServerUpdater _serverUpdater;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        /// <summary>
        /// _locker guards every lazy creation below. A C# lock is reentrant, so getters that call
        /// GetAuthApi while already holding it do not deadlock.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Lets only one DisposeAsync run at a time. A SemaphoreSlim is used because a lock block
        /// cannot contain an await.
        /// </summary>
        private readonly SemaphoreSlim _asyncLocker = new SemaphoreSlim(1, 1);
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly Guid _sessionId;
        private readonly IUrlHandlerConfiguration _urlHandlerConfiguration;
        private readonly IRedisClusterManager _redisClusterManager;

        public HttpServerConnection(
            IDatabaseManager databaseManager,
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
            // The marshaller produces callback proxies whose calls end in SessionCallbackAdapter,
            // that is, as raw bytes on the session callback. The unmarshaller receives this object
            // as the factory it asks for implementations.
            _marshaller = marshallingFactory.GetMarshaller(new SessionCallbackAdapter(callback));
            _unmarshaller = marshallingFactory.GetUnmarshaller(this);
            _rulesCollection = rules;
            _fileArchiveOperationsPool = faOpsPool;
            _databasesConfiguration = databasesConfiguration;
            _metricsEvents = metricsEvents;
            _sessionId = sessionId;
            _urlHandlerConfiguration = urlHandlerConfiguration;
            _redisClusterManager = redisClusterManager;
        }

        /// <summary>
        /// Disposes a snapshot copy of _toDispose, so the loop does not depend on the live list. A
        /// failure in one item is logged and the remaining items are still disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await _asyncLocker.WaitAsync();
            try
            {
                foreach (var item in _toDispose.ToList())
                {
                    try
                    {
                        await item.DisposeAsync();
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(typeof(HttpServerConnection)).Error("failed to dispose " + item.GetType().Name, ex);
                    }
                }
            }
            finally
            {
                _asyncLocker.Release();
            }
        }

        /// <summary>
        /// Hands the request to the unmarshaller together with an authorization step bound to this
        /// call's bearer token. The unmarshaller invokes that step with the method it resolved.
        /// </summary>
        public Task<object> CallAsync(ICallData request, string bearerToken)
        {
            return _unmarshaller.CallAsync(request,
                m => AuthorizeCallAsync(m, bearerToken));
        }

        /// <summary>
        /// Methods flagged AllowUnauthorizedCall skip the check. For any other method, the
        /// authentication object is created if needed and then given the bearer token through
        /// AcceptBearerAsync.
        /// </summary>
        private async Task AuthorizeCallAsync(Welletec.Pilot.Transport.CachedMethodInfo method, string bearerToken)
        {
            if (method.AllowUnauthorizedCall) 
                return;
            await GetAuthApi().AcceptBearerAsync(bearerToken);
        }

        /// <summary>
        /// The info API has no token check, so this and GetUrls answer even before login.
        /// </summary>
        public string GetServerInfo()
        {
            return GetServerInfoApi().GetServerInfo();
        }

        public HtmlOrUrl GetUrls(string url)
        {
            return GetServerInfoApi().GetUrls(url);
        }

        /// <summary>
        /// Empty until GetAuthApi has created the authentication object and its weak handle is
        /// alive; otherwise it is that object's token. The token-gated getters below treat an empty
        /// value as not logged in.
        /// </summary>
        public string Token => _authObjectWeak != null && _authObjectWeak.IsAlive ? _authObjectWeak.Target.Token : string.Empty;

        /// <summary>
        /// Resolves an interface name by exact, case-sensitive comparison. A sync name such as
        /// IServerApi gets the same lazily created object as its async name, wrapped as a
        /// SyncSurrogateImplementation under the async name, so both share one instance and one
        /// state. IServerAdminApi additionally goes through ServerAdminApiSyncAsyncAdapter under
        /// the IServerAdminApiSyncSurrogate name.
        /// </summary>
        public IImplementation GetImplementation(string interfaceName)
        {
            if (interfaceName == "IServerAsyncApi")
                return new Implementation(GetServerAsyncApi(), interfaceName);

            if (interfaceName == "IServerApi")
                return new SyncSurrogateImplementation(GetServerAsyncApi(), "IServerAsyncApi");

            if (interfaceName == "IServerAdminAsyncApi")
                return new Implementation(GetServerAdminApi(), interfaceName);

            if (interfaceName == "IServerAdminApi")
                return new SyncSurrogateImplementation(new ServerAdminApiSyncAsyncAdapter(GetServerAdminApi()), "IServerAdminApiSyncSurrogate");

            if (interfaceName == "IFileArchiveAsyncApi")
                return new Implementation(GetFileArchiveAsyncApi(), interfaceName);

            if (interfaceName == "IFileArchiveApi")
                return new SyncSurrogateImplementation(GetFileArchiveAsyncApi(), "IFileArchiveAsyncApi");

            if (interfaceName == "IServerUpdateApi")
                return new Implementation(GetServerUpdateApi(), interfaceName);

            if (interfaceName == "IAdminServerUpdateApi")
                return new Implementation(GetAdminServerUpdateApi(), interfaceName);

            if (interfaceName == "IMessagesAsyncApi")
                return new Implementation(GetMessagesAsyncApi(), interfaceName);

            if (interfaceName == "IMessagesApi")
                return new SyncSurrogateImplementation(GetMessagesAsyncApi(), "IMessagesAsyncApi");

            // The import session checks its root administrator itself (RootAuthorize).
            if (interfaceName == "IImportApi")
                return new Implementation(GetImportApi(), interfaceName);

            // Both authentication names return the same object, so sync and async clients share
            // one login state.
            if (interfaceName == "IAuthenticationApi")
                return new Implementation(GetAuthApi(), interfaceName);

            if (interfaceName == "IAuthenticationAsyncApi")
                return new Implementation(GetAuthApi(), interfaceName);

            // Events are refused unless the session's person has IsAdmin set. The check happens
            // here, before GetEventsApi runs, because that getter has no check of its own.
            if (interfaceName == "IEventsApi")
            {
                if (!_authApi.Person.IsAdmin)
                    throw new PilotSecurityAccessDeniedException("This operation requires administrator rights. Please ensure that the service is accessed using an administrative account.");
                return new Implementation(GetEventsApi(), interfaceName);
            }

            if (interfaceName == "IUserActionJournalApi") 
                return new Implementation(GetUserActionJournalApi(), interfaceName);

            if (interfaceName == "IServerCommandApi") 
                return new Implementation(GetServerCommandApi(), interfaceName);

            if (interfaceName == "IExternalTasksAsyncApi") 
                return new Implementation(GetExternalTasksAsyncApi(), interfaceName);

            // Unknown names fall through to extensions, which need a chosen database and a
            // logged-in person. The container gives the extension a DatabaseBackend for that
            // database and person, backed by the database's file archive, plus a factory for
            // session callbacks.
            if (!string.IsNullOrEmpty(_authApi.DatabaseName) && _authApi.Person != null)
            {
                var database = _databaseManager.GetDatabase(_authApi.DatabaseName);
                 var backend = new DatabaseBackend(database, _authApi.Person, new FileStorageHandler(database.FileArchive)); 
                var container = new ServerApiServiceContainer();
                container.RegisterService<IModifierBackend>(backend);
                var extensionCallbackFactory = new SessionCallbackFactory(_callback);
                container.RegisterService<ISessionCallbackFactory>(extensionCallbackFactory);

                // Each call builds a new backend and container. A disposable extension is wrapped
                // in AsyncDisposable and tracked, so DisposeAsync releases it with the session.
                if (_serverApiFactory.TryCreate(interfaceName, container, out object extension))
                {
                    if (extension is IDisposable disposable)
                        _toDispose.Add(new AsyncDisposable(disposable));
                    return new Implementation(extension, interfaceName);
                }
            }

            // Reached for names that no branch and no extension handles. This includes every
            // extension name while no database or person is set.
            throw new NotImplementedException(interfaceName);
        }

        /// <summary>
        /// Double-checked locking: the unlocked null test keeps later calls cheap, and the second
        /// test inside the lock stops two threads from both creating an object. _authApi is set
        /// last, after the object is registered for disposal and the weak handle is set. The same
        /// pattern repeats in every getter below.
        /// </summary>
        private IAuthenticationObject GetAuthApi()
        {
            if (_authApi == null)
            {
                lock (_locker)
                {
                    if (_authApi == null)
                    {
                        // The final argument tells the authentication object whether a Redis
                        // cluster manager is configured.
                        var apiObject = new AuthenticationObject(_databaseManager, _adminManager,
                            _windowsAuth, _ldapAuth, _licenseConnectionPool, _databaseLogicFactory, _metricsEvents, _endPoint, _sessionId, _databasesConfiguration.Configuration.IgnoreUserActionsLogging, _redisClusterManager != null);
                        _toDispose.Add(apiObject);
                        // Callers get the logging wrapper. The raw object is kept only in
                        // _toDispose and behind the weak handle for Token.
                        var logger = new AuthenticationApiLogger(apiObject, LogManager.GetLogger(typeof(AuthenticationObject)));
                        _authObjectWeak = new Welletec.Pilot.Core.WeakReference<AuthenticationObject>(apiObject);
                        _authApi = logger;
                    }
                }
            }
            return _authApi;
        }

        /// <summary>
        /// Has no token check of its own; GetImplementation checks admin rights before calling it.
        /// The events callback is a marshaller proxy to this session's client.
        /// </summary>
        private IEventsApi GetEventsApi()
        {
            if (_eventsApi == null)
            {
                lock (_locker)
                {
                    if (_eventsApi == null)
                    {
                        var callback = _marshaller.Get<IEventsCallback>();
                        var api = new EventsApiObject(_databaseManager, callback, _authApi, _databaseLogicFactory, _rulesCollection);
                        _toDispose.Add(api);
                        _eventsApi = api;
                    }
                }
            }
            return _eventsApi;
        }

        /// <summary>
        /// Throws UnauthorizedAccessException before creating anything whenever Token is empty. The
        /// user-level getters for commands, file archive, messages, journal and external tasks do
        /// the same.
        /// </summary>
        private IServerAsyncApi GetServerAsyncApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_serverApi == null)
            {
                lock (_locker)
                {
                    if (_serverApi == null)
                    {
                        var logger = LogManager.GetLogger(typeof(ServerObject));
                        // Builds the callback chain: the marshaller proxy for IServerCallback,
                        // wrapped together with the session callback by ClosableServerCallback,
                        // then wrapped in CallbackWrapper with the authentication object and
                        // logger. ServerObject only sees the outer wrapper.
                        var safeCallback = new CallbackWrapper(new ClosableServerCallback(_marshaller.Get<IServerCallback>(), _callback), _authApi, logger);
                        var api = new ServerObject(_databaseManager, _callbackPool, _notifier, safeCallback, _adminCallbackPool, _authApi,
                            _databaseLogicFactory, _rulesCollection, _metricsEvents, _databasesConfiguration.Configuration.IgnoreUserActionsLogging);
                        _toDispose.Add(api);
                        var apiLogger = new ServerApiLogger(api, logger);
                        _serverObjectWeak = new Welletec.Pilot.Core.WeakReference<ServerObject>(api);
                        _serverApi = apiLogger;
                    }
                }
            }
            return _serverApi;
        }

        private IServerCommandApi GetServerCommandApi() 
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_serverCommandApi == null)
            {
                lock (_locker)
                {
                    if (_serverCommandApi == null)
                    {
                        var callback = new ClosableServerCommandCallback(_marshaller.Get<IServerCommandCallback>(), _callback);
                        // A configured Redis cluster manager selects RedisServerCommandObject,
                        // otherwise ServerCommandObject is used. Both get the same closable
                        // callback and authentication object.
                        var commandApi = _redisClusterManager == null 
                            ? new ServerCommandObject(callback, _databaseManager, _authApi)
                            : new RedisServerCommandObject(callback, _databaseManager, _authApi);
                        _toDispose.Add(commandApi);
                        _serverCommandApi = commandApi;
                    }
                }
            }
            return _serverCommandApi;
        }

        /// <summary>
        /// Has no token check; access control comes from AdminObjectAuthChecker, which sits between
        /// the logger and the admin object. GetAuthApi is called while _locker is held, which works
        /// because the lock is reentrant. Because that call is an argument to AdminObject, _authApi
        /// is already set when the checker is built just after.
        /// </summary>
        private IAdminObject GetServerAdminApi()
        {
            if (_adminObject == null)
            {
                lock (_locker)
                {
                    if (_adminObject == null)
                    {
                        var callback = _marshaller.Get<IServerAdminCallback>();
                        var adminApi = new AdminObject(_databaseManager, _callbackPool, _notifier, _databaseAdministratorManager,
                            _adminManager, _reservationConnector, callback, _adminCallbackPool, _licenseConnectionPool, _databaseLogicFactory, _fileSystemProvider, GetAuthApi(), _fileArchiveOperationsPool, _serverStorageFactory,
                            _redisClusterManager, _databasesConfiguration.Configuration.IgnoreUserActionsLogging);
                        _toDispose.Add(adminApi);
                        var logger = new AdminObjectLogger(new AdminObjectAuthChecker(_authApi, adminApi), LogManager.GetLogger(typeof(AdminObject)));
                        _adminObject = logger;
                    }
                }
            }
            return _adminObject;
        }

        private IFileArchiveAsyncApi GetFileArchiveAsyncApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_fileArchiveApi == null)
            {
                lock (_locker)
                {
                    if (_fileArchiveApi == null)
                    {
                        // Built from the database manager's file archive configuration plus the
                        // databases configuration and authentication object. It is not added to
                        // _toDispose.
                        var archiveApi = new FileArchiveObject(_databaseManager.GetFileArchiveConfiguration(), _databasesConfiguration, _authApi, _databaseManager);
                        var logger = new FileArchiveObjectLogger(archiveApi, LogManager.GetLogger(typeof(FileArchiveObject)));
                        _fileArchiveApi = logger;
                    }
                }
            }
            return _fileArchiveApi;
        }

        private IMessagesAsyncApi GetMessagesAsyncApi()
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_messagesApi == null)
            {
                lock (_locker)
                {
                    if (_messagesApi == null)
                    {
                        var callback = _marshaller.Get<IMessageCallback>();
                        var logger = LogManager.GetLogger(typeof(MessagesApiObject));
                        var api = new MessagesApiObject(_databaseManager, callback, _messageCallbackPool, _authApi, logger);
                        var apiLogger = new MessagesApiLogger(api, logger);
                        // The inner object is registered for disposal, while callers receive the
                        // logging wrapper.
                        _toDispose.Add(api);
                        _messagesApi = apiLogger;
                    }
                }
            }
            return _messagesApi;
        }

        private IServerUpdateApi GetServerUpdateApi()
        {
            if (_serverUpdateApi == null)
            {
                lock (_locker)
                {
                    if (_serverUpdateApi == null)
                    {
                        // Has no token check and is not registered for disposal. Its callback is a
                        // marshaller proxy for IServerUpdateCallback.
                        var api = new ServerUpdate(_marshaller.Get<IServerUpdateCallback>(), _serverUpdater, _licenseConnectionPool, _databaseManager);
                        var apiLogger = new ServerUpdateLogger(api, LogManager.GetLogger(typeof(ServerUpdate)));
                        _serverUpdateApi = apiLogger;
                    }
                }
            }
            return _serverUpdateApi;
        }

        private IImportApi GetImportApi()
        {
            if (_importApi == null)
            {
                lock (_locker)
                {
                    if (_importApi == null)
                    {
                        // Dropping the connection cancels an import left unfinished.
                        var importObject = new ImportObject(_databaseManager, _adminCallbackPool, _windowsAuth, _adminManager, new FileProvider.FileSystemProviderFactory());
                        // Wrapped in AsyncDisposable, as extensions are, so it fits the _toDispose
                        // list.
                        _toDispose.Add(new AsyncDisposable(importObject));
                        _importApi = new ImportApiLogger(importObject, LogManager.GetLogger(typeof(ImportObject)));
                    }
                }
            }
            return _importApi;
        }

        private IAdminServerUpdateApi GetAdminServerUpdateApi()
        {
            if (_adminServerUpdateApi == null)
            {
                lock (_locker)
                {
                    if (_adminServerUpdateApi == null)
                    {
                        var serverUpdate = new AdminServerUpdate(_marshaller.Get<IAdminServerUpdateCallback>(),
                            _serverUpdater);
                        // As with the admin API, access is gated by an authorization checker
                        // rather than a token check. Calling GetAuthApi inside the held lock is
                        // fine because the lock is reentrant.
                        var serverAdminLogger = new AdminServerUpdateLogger(new AdminServerUpdateAuthChecker(GetAuthApi(), serverUpdate),
                            LogManager.GetLogger(typeof(AdminServerUpdate)));
                        _adminServerUpdateApi = serverAdminLogger;
                    }
                }
            }
            return _adminServerUpdateApi;
        }

        private IUserActionJournalApi GetUserActionJournalApi() 
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_userActionJournalApi == null)
            {
                lock (_locker)
                {
                    if (_userActionJournalApi == null)
                    {
                        // Token-gated and registered for disposal; it is returned without a
                        // logging wrapper.
                        var userActionJournalApi = new UserActionJournalApi(_databaseManager, _authApi);
                        _toDispose.Add(userActionJournalApi);
                        _userActionJournalApi = userActionJournalApi;
                    }
                }
            }
            return _userActionJournalApi;
        }

        private IServerInfo GetServerInfoApi()
        {
            if (_infoApi == null)
            {
                lock (_locker)
                {
                    if (_infoApi == null)
                    {
                        // Built from the admin manager, the URL handler configuration and the
                        // configured authentication mode. It is not token-gated and not disposed
                        // with the session.
                        var apiObject = new ServerInfo(_adminManager, _urlHandlerConfiguration, _databasesConfiguration.Configuration.AuthenticationMode);
                        _infoApi = apiObject;
                    }
                }
            }
            return _infoApi;
        }

        private IExternalTasksAsyncApi GetExternalTasksAsyncApi() 
        {
            if (string.IsNullOrEmpty(Token))
                throw new UnauthorizedAccessException();

            if (_externalTasksAsyncApi == null)
            {
                lock (_locker)
                {
                    if (_externalTasksAsyncApi == null)
                    {
                        // Token-gated and wrapped in a logger, but not registered for disposal.
                        var api = new ExternalTasksAsyncApi(_databaseManager, _authApi); 
                        var logger = LogManager.GetLogger(typeof(ExternalTasksAsyncApi));
                        var apiLogger = new ExternalTasksAsyncApiLogger(api, logger);
                        _externalTasksAsyncApi = apiLogger;
                    }
                }
            }
            return _externalTasksAsyncApi;
        }

        /// <summary>
        /// Adapts the session callback to ICallService for the marshaller. Each outgoing call is
        /// serialized with GetBytes and pushed to the client, and an already completed empty byte
        /// array is returned at once. Callbacks are therefore one-way with no reply, and the three
        /// flag parameters are ignored.
        /// </summary>
        private class SessionCallbackAdapter : ICallService
        {
            private readonly ISessionCallback _callback;

            public SessionCallbackAdapter(ISessionCallback callback)
            {
                _callback = callback;
            }

            public Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
            {
                _callback.Callback(data.GetBytes());
                return Task.FromResult(Array.Empty<byte>());
            }
        }
    }
}
