/*
 * Relays cluster-wide notifications over Redis pub/sub. Each Notify method, and
 * ReleaseSessionAsync, publishes an empty or serialized payload to a named channel.
 * SubscribeChannels routes every channel to a matching On handler, which reads the payload and
 * hands one call per registered listener to the shared _eventsQueue. Listeners live in immutable
 * lists that are swapped atomically by the Subscribe and RemoveListener pairs, so a handler loops
 * over a fixed snapshot even while listeners come and go. SetServerVersion also keeps a version
 * string in Redis and stops a node whose version is older than the stored one from continuing.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Server.Core.gRPC.Sessions.Client;
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;
using RedisConfig = Welletec.Pilot.Common.RedisConfig;
using ProtoSerializer = Welletec.Pilot.Common.ProtoSerializer;
using PilotServerOfflineException = Welletec.Pilot.DataClasses.PilotServerOfflineException;

namespace Welletec.Pilot.RedisConnector
{
    public partial class RedisEventsManager : RedisManagerBase, IRedisEventsManager, ISessionReleaseCommandListener, ISessionInvalidationNotifier, IServerEventPublisher, IServerEventSubscriber, IStartupInitializable
    {
        /// <summary>
        /// Key of the plain string value holding the server version. Like every channel name below,
        /// it is passed through GetShardedGlobalName before use, never sent as written.
        /// </summary>
        private const string SERVER_VERSION_STRING_KEY_NAME = "server:version";

        /// <summary>
        /// Channel names shared by the publisher and the subscriber. A node only receives an event
        /// if both sides build the same name from the same constant.
        /// </summary>
        private const string SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME = "server:admin:changed";

        private const string DATABASE_STATE_CHANGED_CHANNEL_NAME = "database:state:changed";

        private const string LDAP_CHANGED_CHANNEL_NAME = "ldap:changed";

        private const string AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME = "ad:changed";

        private const string URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME = "url_handler:changed";

        private const string DATABASE_RENAMED_CHANNEL_NAME = "database:changed:renamed";

        private const string DATABASE_DETACHED_CHANNEL_NAME = "database:changed:detached";

        private const string DATABASE_ADDED_CHANNEL_NAME = "database:changed:added";

        private const string LICENSE_CHANGED_CHANNEL_NAME = "license:changed";

        private const string ACTIVE_SESSION_CHANGED_CHANNEL_NAME = "session:active:changed";

        private const string LICENSE_CONSUMPTION_CHANGED_CHANNEL_NAME = "license:consumption:changed";

        /// <summary>
        /// Command channel rather than a change notice: its payload is a serialized session Guid,
        /// published by ReleaseSessionAsync and read back by OnReleaseSessionCommand.
        /// </summary>
        private const string RELEASE_SESSION_COMMAND_CHANNEL_NAME = "release:session";

        private const string SESSION_INVALIDATED_CHANNEL_NAME = "session:invalidated";

        private const string RESERVATION_CHANGED_CHANNEL_NAME = "reservation:changed";


        /// <summary>
        /// Taken from the Redis config. It serves as NameSuffix and as the prefix of every log
        /// line, so nodes with different cluster ids are kept apart in both.
        /// </summary>
        private readonly string _clusterId;

        /// <summary>
        /// Single queue shared by all incoming-event handlers. Listener callbacks go through it
        /// instead of running directly inside the Redis subscription callback.
        /// </summary>
        private readonly ITaskQueue _eventsQueue = new TaskQueue();

        /// <summary>
        /// One immutable list per listener kind. Writers replace the whole list through
        /// ImmutableInterlocked.Update, and readers enumerate whatever instance the field held when
        /// the loop began.
        /// </summary>
        private ImmutableList<IRedisServerAdminChangedListener> _serverAdminsListeners = ImmutableList<IRedisServerAdminChangedListener>.Empty;
        private ImmutableList<IRedisDatabaseChangedListener> _databaseChangedListeners = ImmutableList<IRedisDatabaseChangedListener>.Empty;
        private ImmutableList<IRedisLdapChangedListener> _ldapListeners = ImmutableList<IRedisLdapChangedListener>.Empty;
        private ImmutableList<IRedisDatabaseStateListener> _databaseStateListeners = ImmutableList<IRedisDatabaseStateListener>.Empty;
        private ImmutableList<ILicenseChangedListener> _licenseChangedListeners = ImmutableList<ILicenseChangedListener>.Empty;
        private ImmutableList<IActiveSessionChangedListener> _activeSessionChangedListeners = ImmutableList<IActiveSessionChangedListener>.Empty;
        private ImmutableList<ILicenseConsumptionChangedListener> _licenseConsumptionChangedListeners = ImmutableList<ILicenseConsumptionChangedListener>.Empty;
        private ImmutableList<IReservationSettingsChangedListener> _reservationChangedListeners = ImmutableList<IReservationSettingsChangedListener>.Empty;
        private ImmutableList<ISessionReleaseCommandListener> _sessionReleaseCommandListeners = ImmutableList<ISessionReleaseCommandListener>.Empty;
        private ImmutableList<IRedisSessionInvalidatedListener> _sessionInvalidatedListeners = ImmutableList<IRedisSessionInvalidatedListener>.Empty;
        private ImmutableList<IRedisAdChangedListener> _adListeners = ImmutableList<IRedisAdChangedListener>.Empty;
        private ImmutableList<IRedisUrlHandlerConfigurationChangedListener> _urlHandlerListeners = ImmutableList<IRedisUrlHandlerConfigurationChangedListener>.Empty;


        /// <summary>
        /// The connection itself comes from the base class through getMultiplexer. Only the cluster
        /// id is kept here.
        /// </summary>
        public RedisEventsManager(RedisConfig config, Func<IConnectionMultiplexer> getMultiplexer, IRedisLogger logger, Guid nodeId) : base(config, getMultiplexer, logger, nodeId)
        {
            _clusterId = config.ClusterId;
        }


        /// <summary>
        /// Startup hook. The work is synchronous and the returned task is already completed.
        /// </summary>
        Task IStartupInitializable.InitializeAsync()
        {
            Initialize();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets up the connection before subscribing, because SubscribeChannels uses _subscriber.
        /// Calling it twice would register every handler a second time.
        /// </summary>
        public void Initialize()
        {
            InitializeConnection();
            SubscribeChannels();
        }

        /// <summary>
        /// Change notices with no data publish RedisValue.EmptyString. Their handlers ignore the
        /// value and only fan the event out to listeners.
        /// </summary>
        public void NotifyReservationsChanged()
        {
            // The publish task is not awaited, so the method returns and logs without waiting for
            // Redis to accept the message. This holds for every Notify method; only
            // ReleaseSessionAsync awaits.
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(RESERVATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), RedisValue.EmptyString);
            LogPublishedEvent("Reservations changed");
        }

        public void NotifyServerAdminsChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), RedisValue.EmptyString);
            LogPublishedEvent("Server administrators changed");
        }

        /// <summary>
        /// Sends the state data as a protobuf-serialized payload. OnDatabaseStateChanged
        /// deserializes the same type, so both sides must keep RedisDatabaseStateData in step.
        /// </summary>
        public void NotifyDatabaseStateChanged(RedisDatabaseStateData data)
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_STATE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(data));
            LogPublishedEvent($"Database state changed ({data.DatabaseName} - {data.State})");
        }

        public void NotifyLdapChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(LDAP_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), RedisValue.EmptyString);
            LogPublishedEvent("Ldap settings changed");
        }

        public void NotifyAdChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), RedisValue.EmptyString);
            LogPublishedEvent("AD attributes mapping changed");
        }

        public void NotifyUrlHandlerConfigurationChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), RedisValue.EmptyString);
            LogPublishedEvent("Url handler configuration changed");
        }

        /// <summary>
        /// The rename payload is sent bare, not wrapped in RedisEventData. OnDatabaseRenamed calls
        /// Deserialize directly to match, so it must not be switched to HandleRedisEvent alone.
        /// </summary>
        public void NotifyDatabaseRenamed(string oldName, string newName)
        {
            var renamedNotification = new DatabaseRenamedNotification
            {
                OldName = oldName,
                NewName = newName
            };

            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_RENAMED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(renamedNotification));
            LogPublishedEvent("Database renamed (" + oldName + " - " + newName + ")");
        }

        public void NotifyDatabaseDetached(string dbName)
        {
            // Detach, add and session-invalidated payloads are wrapped in RedisEventData together
            // with this node's NodeId. Their receivers unpack them through HandleRedisEvent, so
            // the wrapping must match on both sides.
            var detachedNotification = new RedisEventData<DatabaseDetachedNotification>(this.NodeId, new DatabaseDetachedNotification { DbName = dbName });

            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_DETACHED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(detachedNotification));
            LogPublishedEvent("Database detached (" + dbName + ")");
        }

        /// <summary>
        /// Carries everything a receiver needs to attach the database: connection data, file
        /// archives and index path. These fields are passed unchanged to OnDatabaseAdded on every
        /// listener.
        /// </summary>
        public void NotifyDatabaseAdded(string dbName, string connectionData, List<FileArchiveRecord> fileArchives, string indexPath)
        {
            var addedNotification = new RedisEventData<DatabaseAddedNotification>(this.NodeId, new DatabaseAddedNotification
            {
                DbName = dbName,
                ConnectionData = connectionData,
                FileArchives = fileArchives,
                IndexPath = indexPath,
            });

            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_ADDED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(addedNotification));
            LogPublishedEvent("Database added (" + dbName + ")");
        }

        public void NotifyLicenseChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(LICENSE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), RedisValue.EmptyString);
            LogPublishedEvent("License changed");
        }

        /// <summary>
        /// An open event carries the whole session description, while a close event carries only
        /// SessionId and IsOpened. Receivers rebuild a SessionRecord from whatever fields arrived.
        /// </summary>
        public void NotifyActiveSessionChanged(SessionRecord session, bool isOpened)
        {
            var notification = new ActiveSessionChangedNotification
            {
                SessionId = session.SessionId,
                IsOpened = isOpened
            };

            // Every string is replaced by an empty string when null, so the serialized notice
            // never holds a null field. A session with no Ip, for example, is sent as Ip = "".
            if (isOpened)
            {
                notification.Login = session.Login ?? string.Empty;
                notification.DatabaseName = session.DatabaseName ?? string.Empty;
                notification.SelfIdentity = session.SelfIdentity ?? string.Empty;
                notification.Ip = session.Ip ?? string.Empty;
                notification.PositionPath = session.PositionPath ?? string.Empty;
            }

            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(ACTIVE_SESSION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(notification));
            LogPublishedEvent($"Active session changed ({session.SessionId}, opened: {isOpened})");
        }

        /// <summary>
        /// Receivers get exactly these three values. OnLicenseConsumptionChanged passes them on to
        /// each listener in the same order: id, type, count.
        /// </summary>
        public void NotifyLicenseConsumptionChanged(Guid licenseId, int licenseType, int consumedCount)
        {
            var notification = new LicenseConsumptionChangedNotification
            {
                LicenseId = licenseId,
                LicenseType = licenseType,
                ConsumedCount = consumedCount
            };

            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(LICENSE_CONSUMPTION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(notification));
            LogPublishedEvent($"License consumption changed ({licenseId} - {licenseType}, count: {consumedCount})");
        }

        /// <summary>
        /// Implements ISessionReleaseCommandListener by broadcasting instead of releasing locally.
        /// Every node's OnReleaseSessionCommand then calls the listeners registered there, this
        /// node included if it is subscribed to the channel. The only publish that is awaited, so
        /// Redis errors reach the caller.
        /// </summary>
        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            await _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(RELEASE_SESSION_COMMAND_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(sessionId));
            LogPublishedEvent("Release session command is sent");
        }

        /// <summary>
        /// The session kind travels with the id, so receivers can tell which kind of gRPC session
        /// to drop.
        /// </summary>
        public void NotifySessionInvalidated(GrpcSessionKind sessionKind, Guid sessionId)
        {
            var notification = new RedisEventData<SessionInvalidatedNotification>(this.NodeId, new SessionInvalidatedNotification 
            { 
                SessionKind = sessionKind, 
                SessionId = sessionId 
            });

            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(SESSION_INVALIDATED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), Serialize(notification));
            LogPublishedEvent($"Session invalidated ({sessionKind}, {sessionId})");
        }

        /// <summary>
        /// Each Subscribe returns a token whose Dispose removes the same listener. ImmutableList
        /// allows duplicates and Remove drops only the first match: a listener added twice is
        /// called twice per event and needs two disposals.
        /// </summary>
        public IDisposable Subscribe(IRedisDatabaseChangedListener listener)
        {
            // The token is created before the listener is added. Nothing is registered until the
            // update below succeeds.
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            // Update retries its lambda until the compare-exchange succeeds, so concurrent
            // Subscribe and RemoveListener calls never lose each other's changes.
            ImmutableInterlocked.Update(ref _databaseChangedListeners, l => l.Add(listener));
            return subscription;
        }

        /// <summary>
        /// Removing a listener that is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveListener(IRedisDatabaseChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _databaseChangedListeners, l => l.Remove(listener));
        }

        public IDisposable Subscribe(IRedisServerAdminChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _serverAdminsListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisServerAdminChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _serverAdminsListeners, l => l.Remove(listener));
        }

        public IDisposable Subscribe(IRedisLdapChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _ldapListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisLdapChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _ldapListeners, l => l.Remove(listener));
        }

        public IDisposable Subscribe(IRedisAdChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _adListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisAdChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _adListeners, l => l.Remove(listener));
        }

        public IDisposable Subscribe(IRedisUrlHandlerConfigurationChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _urlHandlerListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisUrlHandlerConfigurationChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _urlHandlerListeners, l => l.Remove(listener));
        }

        public IDisposable Subscribe(IRedisDatabaseStateListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _databaseStateListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisDatabaseStateListener listener)
        {
            ImmutableInterlocked.Update(ref _databaseStateListeners, l => l.Remove(listener));
        }

        public IDisposable Subscribe(ILicenseChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _licenseChangedListeners, l => l.Add(listener));
            return subscription;
        }

        public IDisposable Subscribe(IActiveSessionChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _activeSessionChangedListeners, l => l.Add(listener));
            return subscription;
        }
        
        public IDisposable Subscribe(ILicenseConsumptionChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _licenseConsumptionChangedListeners, l => l.Add(listener));
            return subscription;
        }

        public IDisposable Subscribe(IReservationSettingsChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _reservationChangedListeners, l => l.Add(listener));
            return subscription;
        }

        public IDisposable Subscribe(ISessionReleaseCommandListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _sessionReleaseCommandListeners, l => l.Add(listener));
            return subscription;
        }

        public IDisposable Subscribe(IRedisSessionInvalidatedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _sessionInvalidatedListeners, l => l.Add(listener));
            return subscription;
        }

        /// <summary>
        /// These removers are private, so the session, reservation, active-session and consumption
        /// listeners can only be removed by disposing the token that Subscribe returned.
        /// </summary>
        private void RemoveListener(IRedisSessionInvalidatedListener listener)
        {
            ImmutableInterlocked.Update(ref _sessionInvalidatedListeners, l => l.Remove(listener));
        }

        private void RemoveListener(ISessionReleaseCommandListener listener)
        {
            ImmutableInterlocked.Update(ref _sessionReleaseCommandListeners, l => l.Remove(listener));
        }

        private void RemoveListener(IReservationSettingsChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _reservationChangedListeners, l => l.Remove(listener));
        }

        public void RemoveListener(ILicenseChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _licenseChangedListeners, l => l.Remove(listener));
        }

        private void RemoveListener(IActiveSessionChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _activeSessionChangedListeners, l => l.Remove(listener));
        }

        private void RemoveListener(ILicenseConsumptionChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _licenseConsumptionChangedListeners, l => l.Remove(listener));
        }

        /// <summary>
        /// Compares the given version with the one stored in Redis and picks one of three outcomes.
        /// Higher: the stored value is replaced. Lower: the node is refused. Equal: nothing
        /// happens.
        /// </summary>
        public void SetServerVersion(Version version)
        {
            var currentDbServerVersion = GetServerVersion();

            if (ServerVersionIsHigherThenWrittenInDatabase(currentDbServerVersion, version))
            {
                // Sends the Redis CLIENT KILL command with the LADDR filter and _connectionString
                // as its argument before the new version is written.
                _db.Execute("CLIENT", "KILL", "LADDR", _connectionString);

                // Writes version.ToString(), which keeps the component count of the Version passed
                // in, so later parses return the same shape.
                _db.StringSet(GetShardedGlobalName(SERVER_VERSION_STRING_KEY_NAME), version.ToString());
            }
            else if (ServerVersionIsLowerThenWrittenInDatabase(currentDbServerVersion, version))
            {
                // A node older than the version already recorded refuses to continue with this
                // exception.
                throw new PilotServerOfflineException("Server is unavailable");
            }
        }

        internal Version GetServerVersion()
        {
            // A missing key comes back as a null RedisValue, which casts to a null string.
            // TryParse then fails and falls through to the default.
            if (!Version.TryParse((string)_db.StringGet(GetShardedGlobalName(SERVER_VERSION_STRING_KEY_NAME)), out var version))
            {
                return new Version("0.0.0.0");
            }

            return version;
        }

        /// <summary>
        /// Version.CompareTo checks Major, Minor, Build and Revision in turn, and an absent
        /// component counts as -1. So 2.1 compares lower than a stored 2.1.0.0.
        /// </summary>
        private static bool ServerVersionIsLowerThenWrittenInDatabase(Version currentDbServerVersion, Version version)
        {
            return version.CompareTo(currentDbServerVersion) < 0;
        }

        /// <summary>
        /// Strictly greater only. An equal version triggers neither the write nor the exception.
        /// </summary>
        private static bool ServerVersionIsHigherThenWrittenInDatabase(Version currentDbServerVersion, Version version)
        {
            return version.CompareTo(currentDbServerVersion) > 0;
        }

        /// <summary>
        /// Prefixes every message with the cluster id, for example "[c1] License changed" when the
        /// id is c1.
        /// </summary>
        protected override void Log(string message)
        {
            _logger.Info("[" + _clusterId + "] " + message);
        }

        /// <summary>
        /// Registers one handler per channel. UnsubscribeChannels must list the same channel and
        /// handler pairs, or a handler stays attached after shutdown.
        /// </summary>
        private void SubscribeChannels()
        {
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnServerAdminChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_STATE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseStateChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(LDAP_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnLdapChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnADAttributesMappingChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnUrlHandlerConfigurationChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_RENAMED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseRenamed);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_DETACHED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseDetached);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_ADDED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseAdded);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(LICENSE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnLicenseChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(ACTIVE_SESSION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnActiveSessionChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(LICENSE_CONSUMPTION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnLicenseConsumptionChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(RESERVATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnReservationChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(RELEASE_SESSION_COMMAND_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnReleaseSessionCommand);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(SESSION_INVALIDATED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnSessionInvalidated);
        }

        /// <summary>
        /// Passes each handler explicitly, so only these handlers are removed from the channels.
        /// </summary>
        public override void UnsubscribeChannels()
        {
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnServerAdminChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_STATE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseStateChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(LDAP_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnLdapChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnUrlHandlerConfigurationChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnADAttributesMappingChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_RENAMED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseRenamed);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_DETACHED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseDetached);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_ADDED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnDatabaseAdded);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(LICENSE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnLicenseChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(ACTIVE_SESSION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnActiveSessionChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(LICENSE_CONSUMPTION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnLicenseConsumptionChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(RESERVATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnReservationChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(RELEASE_SESSION_COMMAND_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnReleaseSessionCommand);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(SESSION_INVALIDATED_CHANNEL_NAME), RedisChannel.PatternMode.Auto), OnSessionInvalidated);
        }

        /// <summary>
        /// Supplies the cluster id as the name suffix the base class uses when building names.
        /// </summary>
        protected override string NameSuffix => _clusterId;

        /// <summary>
        /// Ordinal substring test: any key containing HashTag anywhere counts as owned by this
        /// manager.
        /// </summary>
        protected override bool IsOwnKey(string key)
        {
            return key.IndexOf(HashTag, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Handlers for data-free events ignore the payload and just fan out OnChange.
        /// </summary>
        private void OnLdapChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("Ldap settings changed");

            // The foreach reads the field once, so a listener added or removed while this loop
            // runs only affects the next event.
            foreach (var listener in _ldapListeners)
            {
                // Each iteration captures its own listener variable, so every queued call targets
                // the listener from that iteration.
                EnqueueEvent(_eventsQueue, () => listener.OnChange());
            }
        }

        private void OnADAttributesMappingChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("AD attributes mapping changed");

            foreach (var listener in _adListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnChange());
            }
        }

        private void OnUrlHandlerConfigurationChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("Url handler configuration changed");

            foreach (var listener in _urlHandlerListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnChange());
            }
        }

        /// <summary>
        /// The payload is deserialized once, and the same data instance is shared by every queued
        /// listener call.
        /// </summary>
        private void OnDatabaseStateChanged(RedisChannel channel, RedisValue value)
        {
            // A payload that fails to deserialize throws here, before anything is logged or
            // queued.
            var data = Deserialize<RedisDatabaseStateData>(value);
            LogReceivedEvent($"Database state changed ({data.DatabaseName} - {data.State})");
            foreach (var listener in _databaseStateListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnDatabaseStateChanged(data));
            }
        }

        private void OnServerAdminChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("Server administrator changed");
            foreach (var listener in _serverAdminsListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnChange());
            }
        }

        /// <summary>
        /// Reads the bare DatabaseRenamedNotification that NotifyDatabaseRenamed publishes.
        /// </summary>
        private void OnDatabaseRenamed(RedisChannel channel, RedisValue value)
        {
            var data = Deserialize<DatabaseRenamedNotification>(value);

            LogReceivedEvent("Database renamed (" + data.OldName + " - " + data.NewName + ")");
            foreach (var listener in _databaseChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnDatabaseRenamed(data.OldName, data.NewName));
            }
        }

        /// <summary>
        /// Unwraps the RedisEventData envelope through HandleRedisEvent; the callback gets the
        /// inner notification.
        /// </summary>
        private void OnDatabaseDetached(RedisChannel channel, RedisValue value)
        {
            // Listener dispatch happens inside the callback, so it runs only if HandleRedisEvent
            // invokes it.
            this.HandleRedisEvent<DatabaseDetachedNotification>(value, data =>
            {
                LogReceivedEvent("Database detached (" + data.DbName + ")");
                foreach (var listener in _databaseChangedListeners)
                {
                    EnqueueEvent(_eventsQueue, () => listener.OnDatabaseDetached(data.DbName));
                }
            });
        }

        /// <summary>
        /// Same envelope handling as the detach event, and shared with it through
        /// _databaseChangedListeners.
        /// </summary>
        private void OnDatabaseAdded(RedisChannel channel, RedisValue value)
        {
            this.HandleRedisEvent<DatabaseAddedNotification>(value, data =>
            {
                LogReceivedEvent("Database added (" + data.DbName + ")");

                foreach (var listener in _databaseChangedListeners)
                {
                    // The FileArchives list object from the deserialized payload goes to every
                    // listener.
                    EnqueueEvent(_eventsQueue, () => listener.OnDatabaseAdded(data.DbName, data.ConnectionData, data.FileArchives, data.IndexPath));
                }
            });
        }

        /// <summary>
        /// The reservation payload is empty, and both arguments go unused.
        /// </summary>
        private void OnReservationChanged(RedisChannel arg1, RedisValue arg2)
        {
            LogReceivedEvent("Reservation changed");

            foreach (var listener in _reservationChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnReservationChanged());
            }
        }

        /// <summary>
        /// Fans out to two listener lists. _redisLicenseChangedListeners is not managed by the
        /// Subscribe methods shown here.
        /// </summary>
        private void OnLicenseChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("License changed");
            foreach (var listener in _licenseChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnLicenseChangedAsync());
            }

            // Queued after all calls for the first list, so within this event those listeners come
            // second.
            foreach (var listener in _redisLicenseChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnLicenseChangedAsync());
            }
        }

        /// <summary>
        /// Turns the wire notice back into a SessionRecord. For a close event only SessionId is
        /// meaningful, and the other fields keep whatever the serializer restored.
        /// </summary>
        private void OnActiveSessionChanged(RedisChannel channel, RedisValue value)
        {
            var notification = Deserialize<ActiveSessionChangedNotification>(value);
            LogReceivedEvent($"Active session changed ({notification.SessionId}, opened: {notification.IsOpened})");

            // One SessionRecord is built per event and shared by all listeners, so a listener that
            // changes it affects the ones after it.
            var session = new SessionRecord
            {
                SessionId = notification.SessionId,
                Login = notification.Login,
                DatabaseName = notification.DatabaseName,
                SelfIdentity = notification.SelfIdentity,
                Ip = notification.Ip,
                PositionPath = notification.PositionPath
            };

            foreach (var listener in _activeSessionChangedListeners)
            {
                // IsOpened is read from the notification, not the record, which carries no open or
                // close flag.
                EnqueueEvent(_eventsQueue, () => listener.OnActiveSessionChanged(session, notification.IsOpened));
            }
        }

        /// <summary>
        /// Values are passed through unchanged. For example, id X, type 3 and count 5 reach each
        /// listener as (X, 3, 5).
        /// </summary>
        private void OnLicenseConsumptionChanged(RedisChannel channel, RedisValue value)
        {
            var notification = Deserialize<LicenseConsumptionChangedNotification>(value);
            LogReceivedEvent($"License consumption changed ({notification.LicenseId} - {notification.LicenseType}, count: {notification.ConsumedCount})");

            foreach (var listener in _licenseConsumptionChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnLicenseConsumptionChanged(
                    notification.LicenseId, 
                    notification.LicenseType, 
                    notification.ConsumedCount));
            }
        }

        /// <summary>
        /// Reacts to ReleaseSessionAsync from any node, this one included.
        /// </summary>
        private void OnReleaseSessionCommand(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("Release session invoked");

            // The payload is a bare serialized Guid, the counterpart of Serialize(sessionId) in
            // ReleaseSessionAsync.
            var sessionId = Deserialize<Guid>(value);

            foreach (var listener in _sessionReleaseCommandListeners)
            {
                // Only the registered release listeners act on the command, and this manager
                // itself is not among them unless it was subscribed.
                EnqueueEvent(_eventsQueue, () => listener.ReleaseSessionAsync(sessionId));
            }
        }

        /// <summary>
        /// Unwraps the RedisEventData envelope published by NotifySessionInvalidated.
        /// </summary>
        private void OnSessionInvalidated(RedisChannel channel, RedisValue value)
        {
            this.HandleRedisEvent<SessionInvalidatedNotification>(value, data =>
            {
                LogReceivedEvent($"Session invalidated ({data.SessionKind}, {data.SessionId})");

                foreach (var listener in _sessionInvalidatedListeners)
                {
                    EnqueueEvent(_eventsQueue, () => listener.OnSessionInvalidated(data.SessionKind, data.SessionId));
                }
            });
        }

        /// <summary>
        /// Protobuf-encodes any value into a byte array, which converts implicitly to RedisValue
        /// for publishing.
        /// </summary>
        protected static RedisValue Serialize<T>(T item)
        {
            using (var stream = new MemoryStream())
            {
                // The item type must be one that ProtoSerializer can encode. Every payload in this
                // class goes through here.
                ProtoSerializer.Serialize(stream, item);
                stream.Position = 0;
                // ToArray copies the whole stream buffer into a new array, so the result outlives
                // the disposed stream.
                return stream.ToArray();
            }
        }


        /// <summary>
        /// Tears down the base class first, then the event queue used by the handlers.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ((IDisposable)_eventsQueue)?.Dispose();
        }
           
    }
}
