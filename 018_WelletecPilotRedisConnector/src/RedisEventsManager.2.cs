using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Transport;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Relays cluster change events between nodes over pub/sub channels and hands each received
    /// event to registered listeners through one task queue. It also guards the version stored for
    /// the cluster.
    /// </summary>
    public class RedisEventsManager : RedisManagerBase, IRedisEventsManager
    {
        private readonly string _clusterId;
        private const string SERVER_VERSION_STRING_KEY_NAME = "server:version";
        private const string SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME = "server:admin:changed";
        private const string DATABASE_STATE_CHANGED_CHANNEL_NAME = "database:state:changed";
        private const string LDAP_CHANGED_CHANNEL_NAME = "ldap:changed";
        private const string AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME = "ad:changed";
        private const string URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME = "url_handler:changed";
        private const string DATABASE_RENAMED_CHANNEL_NAME = "database:changed:renamed";
        private const string DATABASE_DETACHED_CHANNEL_NAME = "database:changed:detached";
        private const string LICENSE_CHANGED_CHANNEL_NAME = "license:changed";
        private const string RELEASE_SESSION_COMMAND_CHANNEL_NAME = "release:session";
        private const string RESERVATION_CHANGED_CHANNEL_NAME = "reservation:changed";

        private readonly ITaskQueue _eventsQueue = new TaskQueue();
        private ImmutableList<IRedisServerAdminChangedListener> _serverAdminsListeners = ImmutableList<IRedisServerAdminChangedListener>.Empty;
        private ImmutableList<IRedisDatabaseChangedListener> _databaseChangedListeners = ImmutableList<IRedisDatabaseChangedListener>.Empty;
        private ImmutableList<IRedisLdapChangedListener> _ldapListeners = ImmutableList<IRedisLdapChangedListener>.Empty;
        private ImmutableList<IRedisDatabaseStateListener> _databaseStateListeners = ImmutableList<IRedisDatabaseStateListener>.Empty;
        private ImmutableList<IRedisLicenseChangedListener> _licenseChangedListeners = ImmutableList<IRedisLicenseChangedListener>.Empty;
        private ImmutableList<IReservationSettingsChangedListener> _reservationChangedListeners = ImmutableList<IReservationSettingsChangedListener>.Empty;
        private ImmutableList<ISessionReleaseCommandListener> _sessionReleaseCommandListeners = ImmutableList<ISessionReleaseCommandListener>.Empty;
        private ImmutableList<IRedisAdChangedListener> _adListeners = ImmutableList<IRedisAdChangedListener>.Empty;
        private ImmutableList<IRedisUrlHandlerConfigurationChangedListener> _urlHandlerListeners = ImmutableList<IRedisUrlHandlerConfigurationChangedListener>.Empty;

        public RedisEventsManager(RedisConfig config, Func<IConnectionMultiplexer> getMultiplexer, IRedisLogger logger, Guid nodeId) : base(config, getMultiplexer, logger, nodeId)
        {
            _clusterId = config.ClusterId;
        }

        Task IStartupInitializable.InitializeAsync()
        {
            Initialize();
            return Task.CompletedTask;
        }

        /// <summary>
        /// SubscribeChannels uses _subscriber, so the connection has to be initialized first.
        /// </summary>
        public void Initialize()
        {
            InitializeConnection();
            SubscribeChannels();
        }

        public void NotifyReservationsChanged()
        {
            // The payload is empty because receivers only need the signal, and
            // OnReservationChanged ignores the value.
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(RESERVATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), RedisValue.EmptyString);
            LogPublishedEvent("Reservations changed");
        }

        public void NotifyServerAdminsChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), RedisValue.EmptyString);
            LogPublishedEvent("Server administrators changed");
        }

        public void NotifyDatabaseStateChanged(RedisDatabaseStateData data)
        {
            // Receivers deserialize this payload as RedisDatabaseStateData, so the published type
            // has to stay the same.
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_STATE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), Serialize(data));
            LogPublishedEvent($"Database state changed ({data.DatabaseName} - {data.State})");
        }

        public void NotifyLdapChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(LDAP_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), RedisValue.EmptyString);
            LogPublishedEvent("Ldap settings changed");
        }

        public void NotifyAdChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), RedisValue.EmptyString);
            LogPublishedEvent("AD attributes mapping changed");
        }

        public void NotifyUrlHandlerConfigurationChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), RedisValue.EmptyString);
            LogPublishedEvent("Url handler configuration changed");
        }

        public void NotifyDatabaseRenamed(string oldName, string newName)
        {
            var e = new DatabaseRenamedNotification { OldName = oldName, NewName = newName };
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_RENAMED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), Serialize(e));
            LogPublishedEvent("Database renamed (" + oldName + " - " + newName + ")");
        }


        public void NotifyDatabaseDetached(string dbName)
        {
            // The NodeId is carried with the notification, and the receiving side reads it back
            // through HandleRedisEvent.
            var e = new RedisEventData<DatabaseDetachedNotification>(NodeId, new DatabaseDetachedNotification { DbName = dbName });
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(DATABASE_DETACHED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), Serialize(e));
            LogPublishedEvent("Database detached (" + dbName + ")");
        }

        public void NotifyLicenseChanged()
        {
            _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(LICENSE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), RedisValue.EmptyString);
            LogPublishedEvent("License changed");
        }

        public async Task ReleaseSessionAsync(Guid sessionId)
        {
            // This is the only publish that is awaited, so the caller sees any publish error. The
            // other Notify methods return without waiting for their publish.
            await _subscriber.PublishAsync(new RedisChannel(GetShardedGlobalName(RELEASE_SESSION_COMMAND_CHANNEL_NAME), RedisChannel.PatternMode.Literal), Serialize(sessionId));
            LogPublishedEvent("Release session command is sent");
        }

        public IDisposable Subscribe(IRedisDatabaseChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            // The subscription is returned to the caller, and disposing it removes this listener
            // again. ImmutableList.Add keeps duplicates, so the same listener added twice is
            // notified twice, and each removal drops only one copy.
            ImmutableInterlocked.Update(ref _databaseChangedListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisDatabaseChangedListener listener)
        {
            // ImmutableInterlocked.Update retries on a race, so concurrent Subscribe and
            // RemoveListener calls never lose an update. Removing a listener that is not present
            // leaves the list unchanged.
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

        public IDisposable Subscribe(IRedisLicenseChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _licenseChangedListeners, l => l.Add(listener));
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

        private void RemoveListener(ISessionReleaseCommandListener listener)
        {
            ImmutableInterlocked.Update(ref _sessionReleaseCommandListeners, l => l.Remove(listener));
        }

        private void RemoveListener(IReservationSettingsChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _reservationChangedListeners, l => l.Remove(listener));
        }

        public void RemoveListener(IRedisLicenseChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _licenseChangedListeners, l => l.Remove(listener));
        }

        public void SetServerVersion(Version version)
        {
            var currentDbServerVersion = GetServerVersion();

            if (ServerVersionIsHigherThenWrittenInDatabase(currentDbServerVersion, version))
            {
                // Closes the client connections whose local address matches _connectionString
                // before the new version is stored. This runs only when this node is newer than
                // the stored version.
                _db.Execute("CLIENT", "KILL", "LADDR", _connectionString);
                _db.StringSet(GetShardedGlobalName(SERVER_VERSION_STRING_KEY_NAME), version.ToString());
            }
            else if (ServerVersionIsLowerThenWrittenInDatabase(currentDbServerVersion, version))
            {
                // A node older than the version already stored must not join the cluster, so
                // startup fails here and nothing is written.
                throw new PilotServerOfflineException("Server is unavailable");
            }
        }

        internal Version GetServerVersion()
        {
            var serverVersionString = (string)_db.StringGet(GetShardedGlobalName(SERVER_VERSION_STRING_KEY_NAME));
            var result = Version.TryParse(serverVersionString, out var version) ? version : new Version("0.0.0.0");
            return result;
        }

        private static bool ServerVersionIsLowerThenWrittenInDatabase(Version currentDbServerVersion, Version version)
        {
            // Compares by Version ordering, so 2.10 is above 2.9, unlike a string comparison.
            return version.CompareTo(currentDbServerVersion) < 0;
        }

        private static bool ServerVersionIsHigherThenWrittenInDatabase(Version currentDbServerVersion, Version version)
        {
            return version.CompareTo(currentDbServerVersion) > 0;
        }

        protected override void Log(string message)
        {
            _logger.Info($"[{_clusterId}] {message}");
        }

        /// <summary>
        /// Every channel name goes through GetShardedGlobalName, both here and in the Notify
        /// methods. Publisher and subscriber therefore have to use the same constant for an event
        /// to arrive.
        /// </summary>
        private void SubscribeChannels()
        {
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnServerAdminChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_STATE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnDatabaseStateChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(LDAP_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnLdapChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnADAttributesMappingChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnUrlHandlerConfigurationChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_RENAMED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnDatabaseRenamed);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(DATABASE_DETACHED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnDatabaseDetached);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(LICENSE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnLicenseChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(RESERVATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnReservationChanged);
            _subscriber.Subscribe(new RedisChannel(GetShardedGlobalName(RELEASE_SESSION_COMMAND_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnReleaseSessionCommand);
        }

        /// <summary>
        /// Each handler passed here must be the same method used in SubscribeChannels, so only this
        /// manager's handler is detached from each channel.
        /// </summary>
        public override void UnsubscribeChannels()
        {
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(SERVER_ADMINISTRATOR_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnServerAdminChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_STATE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnDatabaseStateChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(LDAP_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnLdapChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(URL_HANDLER_CONFIGURATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnUrlHandlerConfigurationChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(AD_ATTR_MAPPING_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnADAttributesMappingChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_RENAMED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnDatabaseRenamed);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(DATABASE_DETACHED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnDatabaseDetached);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(LICENSE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnLicenseChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(RESERVATION_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnReservationChanged);
            _subscriber.Unsubscribe(new RedisChannel(GetShardedGlobalName(RELEASE_SESSION_COMMAND_CHANNEL_NAME), RedisChannel.PatternMode.Literal), OnReleaseSessionCommand);
        }

        /// <summary>
        /// Supplies the cluster id as the name suffix.
        /// </summary>
        protected override string NameSuffix => _clusterId;

        protected override bool IsOwnKey(string key)
        {
            // Any key containing the hash tag anywhere counts as owned, using an ordinal match
            // that is case-sensitive.
            return key.IndexOf(HashTag, StringComparison.Ordinal) >= 0;
        }

        private void OnLdapChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("Ldap settings changed");
            // The field holds an immutable list, so the loop walks a snapshot. A listener added or
            // removed during dispatch takes effect from the next event.
            foreach (var listener in _ldapListeners)
            {
                // Listeners are not run on the channel callback. Each call is queued on
                // _eventsQueue, so this handler returns without waiting for listener work.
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

        private void OnDatabaseStateChanged(RedisChannel channel, RedisValue value)
        {
            // The payload is the protobuf bytes written by NotifyDatabaseStateChanged, and the
            // type used here must match the one published.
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

        private void OnDatabaseRenamed(RedisChannel channel, RedisValue value)
        {
            // Renames are published as a bare DatabaseRenamedNotification, without the
            // RedisEventData wrapper that detaches use.
            var data = Deserialize<DatabaseRenamedNotification>(value);
            LogReceivedEvent("Database renamed (" + data.OldName + " - " + data.NewName + ")");
            foreach (var listener in _databaseChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnDatabaseRenamed(data.OldName, data.NewName));
            }
        }

        private void OnDatabaseDetached(RedisChannel channel, RedisValue value)
        {
            // Detach payloads are wrapped in RedisEventData together with the sender's NodeId, so
            // they are read through HandleRedisEvent rather than by deserializing directly.
            HandleRedisEvent<DatabaseDetachedNotification>(value, data =>
            {
                LogReceivedEvent("Database detached (" + data.DbName + ")");
                foreach (var listener in _databaseChangedListeners)
                {
                    EnqueueEvent(_eventsQueue, () => listener.OnDatabaseDetached(data.DbName));
                }
            });
        }

        private void OnReservationChanged(RedisChannel arg1, RedisValue arg2)
        {
            LogReceivedEvent("Reservation changed");
            foreach (var listener in _reservationChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnReservationChanged());
            }
        }

        private void OnLicenseChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("License changed");
            foreach (var listener in _licenseChangedListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.OnLicenseChangedAsync());
            }
        }

        private void OnReleaseSessionCommand(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent("Release session invoked");
            // The value carries the session id serialized by ReleaseSessionAsync. The same Guid is
            // passed to every listener.
            var data = Deserialize<Guid>(value);
            foreach (var listener in _sessionReleaseCommandListeners)
            {
                EnqueueEvent(_eventsQueue, () => listener.ReleaseSessionAsync(data));
            }
        }

        /// <summary>
        /// Hides the base Serialize with protobuf-net serialization. ToArray copies the whole
        /// buffer regardless of Position.
        /// </summary>
        protected static new RedisValue Serialize<T>(T item)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                ProtoSerializer.Serialize(ms, item);
                ms.Position = 0;
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The base is disposed first. Then the event queue is disposed, which drops the queue that
        /// listener calls were enqueued on.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ((IDisposable)_eventsQueue)?.Dispose();
        }
    }
}
