/*
 * Connects one process to Redis and uses Redis both as a shared store and as a message bus between
 * server instances that share a name suffix. Keys and channels are scoped by appending that
 * suffix. The constructor connects and subscribes once; after that, each Notify method publishes a
 * protobuf-encoded payload, and the matching On handler decodes it and passes it to a snapshot of
 * one kind of registered listener. New changesets are appended to a Redis stream, and only the
 * caller that wins a counter-based lock key with a TTL takes the next entry. While that changeset
 * is processed, a background task keeps refreshing the TTL; NotifyChangesetProcessingCompleted
 * must follow GetChangesetForProcessing, and its cancellation makes the task record the entry,
 * release the lock and trim the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Common;
using StackExchange.Redis;
using RedisConfig = Welletec.Pilot.Common.RedisConfig;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Each instance owns one multiplexer and has at most one changeset in flight, tracked by
    /// _expiryExtenderCancellationTokenSource.
    /// </summary>
    public class RedisManager : IRedisManager, IDisposable
    {
        /// <summary>
        /// Key names here and below are local; GetGlobalName appends a colon and the suffix, so
        /// "database:state" with suffix "A" is stored as "database:state:A".
        /// </summary>
        private const string LAST_PROCESSED_CHANGESET_KEY_NAME = "changeset:last:processed";
        /// <summary>
        /// Counter key used as the processing lock: the caller whose increment produced 1 holds it,
        /// and the key carries a TTL of LOCK_TIMEOUT_SEC seconds.
        /// </summary>
        private const string CHANGESETS_LOCK_KEY_NAME = "changesets:lock";
        private const string DATABASE_STATE_KEY_NAME = "database:state";
        /// <summary>
        /// Hash whose fields are object ids in Guid string form and whose values are
        /// protobuf-encoded AccessRecord lists.
        /// </summary>
        private const string ACCESS_RIGHTS_HASH_KEY_NAME = "access:rights";

        /// <summary>
        /// Stream of pending changesets; each entry carries one field whose value is a serialized
        /// RedisChangesetData.
        /// </summary>
        private const string CHANGESETS_STREAM_KEY_NAME = "changesets";

        /// <summary>
        /// Also used as the field name of stream entries in NotifyChangesetCreated.
        /// </summary>
        private const string CHANGESET_PROCESSED_CHANNEL_NAME = "changeset";
        private const string METADATA_CHANGED_CHANNEL_NAME = "metadata:changed";
        private const string PEOPLE_CHANGED_CHANNEL_NAME = "people:changed";
        private const string ORG_UNITS_CHANGED_CHANNEL_NAME = "org:units:changed";
        private const string ACCESS_CHANGED_CHANNEL_NAME = "access:changed";
        private const string NOTIFICATIONS_CHANNEL_NAME = "notifications";
        private const string CUSTOM_NOTIFICATIONS_CHANNEL_NAME = "custom:notifications";
        private const string MESSAGE_SENT_CHANNEL_NAME = "message:sent";
        private const string MESSAGE_TYPING_CHANNEL_NAME = "message:typing";
        /// <summary>
        /// Unlike the other channels, this one is subscribed and published without the suffix, so
        /// every instance on the server sees database state changes whatever its suffix.
        /// </summary>
        private const string DATABASE_STATE_CHANGED_CHANNEL_NAME = "database:state:changed";
        private const string CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME = "changeset:processing:completed";

        /// <summary>
        /// Atomic take-or-count: INCR the key named in ARGV[1] and set its TTL of ARGV[2] seconds
        /// only when the result is 1, that is, when the key did not exist. A result of 1 means the
        /// caller holds the lock; 2 or more means another caller already does, and the TTL is left
        /// untouched.
        /// </summary>
        private const string CHANGESETS_LOCK_SCRIPT = "local x = redis.call('INCR', ARGV[1]) if x == 1 then redis.call('EXPIRE', ARGV[1], ARGV[2]) end return x";

        /// <summary>
        /// Undoes a failed caller's increment only while the counter is above 1, so a missing key
        /// is never recreated and a holder's value is never lowered.
        /// </summary>
        private const string CHANGESETS_LOCK_UNDO_SCRIPT = "local x = tonumber(redis.call('GET', KEYS[1])) if x and x > 1 then return redis.call('DECR', KEYS[1]) end return 0";

        /// <summary>
        /// Event names that Redis sends as the message body on keyspace channels; the handlers
        /// ignore every other event on those keys.
        /// </summary>
        private const string STREAM_ADD_EVENT_NAME = "xadd";
        private const string KEY_EXPIRED_EVENT_NAME = "expired";

        /// <summary>
        /// Exclusive start position for stream reads, so the first entry of the stream is returned
        /// when nothing has been processed yet.
        /// </summary>
        private const string INITIAL_STREAM_ENTRY_ID = "0-0";

        /// <summary>
        /// TTL of the lock key in seconds, set on acquisition and reset on each extension.
        /// </summary>
        private const int LOCK_TIMEOUT_SEC = 10;
        /// <summary>
        /// Delay between extensions, at half the TTL: a lock taken at t=0 and expiring at t=10 is
        /// pushed to t=15 at t=5 and to t=20 at t=10, leaving one spare wake-up before it would
        /// lapse.
        /// </summary>
        private const double QUANTUM_SEC = 5.0;

        /// <summary>
        /// Keyspace notification channels written for database 0; SubscribeChannels substitutes
        /// the configured database number. They fire only if the server has
        /// notify-keyspace-events enabled for stream and expiry events.
        /// </summary>
        private static readonly string ChangesetsStreamKeyEventsChannelName = $"__keyspace@0__:{CHANGESETS_STREAM_KEY_NAME}";
        private static readonly string ChangesetsLockKeyEventsChannelName = $"__keyspace@0__:{CHANGESETS_LOCK_KEY_NAME}";

        /// <summary>
        /// Appended to every key and channel name except the database state channel; also used as
        /// the log prefix and as the marker IsOwnKey checks.
        /// </summary>
        private readonly string _nameSuffix;
        /// <summary>
        /// Non-null only between a GetChangesetForProcessing that returned data and
        /// NotifyChangesetProcessingCompleted; cancelling it ends the extender task and triggers
        /// its bookkeeping.
        /// </summary>
        private CancellationTokenSource _expiryExtenderCancellationTokenSource;
        /// <summary>
        /// Volatile because Dispose writes it and the extender task reads it on a thread-pool
        /// thread.
        /// </summary>
        private volatile bool _disposed;

        private readonly ConnectionMultiplexer _multiplexer;
        private readonly IDatabase _db;
        private readonly IRedisLogger _logger;

        /// <summary>
        /// One lock per listener list, so registering or snapshotting one kind never waits on
        /// another.
        /// </summary>
        private readonly object _listenersLocker = new object();
        private readonly object _messagesListenersLocker = new object();
        private readonly object _changesetsListenersLocker = new object();
        private readonly object _changesetProcessingListenersLocker = new object();
        private readonly object _databaseStateListenersLocker = new object();

        private readonly List<IRedisCallbackListener> _listeners = new List<IRedisCallbackListener>();
        private readonly List<IRedisMessagesListener> _messagesListeners = new List<IRedisMessagesListener>();
        private readonly List<IRedisChangesetsListener> _changesetsListeners = new List<IRedisChangesetsListener>();
        private readonly List<IRedisChangesetProcessingListener> _changesetProcessingListeners = new List<IRedisChangesetProcessingListener>();
        private readonly List<IRedisDatabaseStateListener> _databaseStateListeners = new List<IRedisDatabaseStateListener>();

        /// <summary>
        /// Assigned in SubscribeChannels and used for both subscribing and publishing.
        /// </summary>
        private ISubscriber _subscriber;
        
        public RedisManager(RedisConfig config)
        {
            _logger = RedisLogger.GetLogger();
            // The connection string is parsed first; an encrypted password, when present, replaces
            // any password the string contains.
            var configurationOptions = ConfigurationOptions.Parse(config.ConnectionString.ConnectionString);
            if (!string.IsNullOrEmpty(config.ConnectionString.EncryptedPassword))
            {
                configurationOptions.Password = AesEx.DecryptAes(config.ConnectionString.EncryptedPassword);
            }
            // With this off, Connect returns even if the server is not reachable yet, and the
            // multiplexer keeps retrying in the background.
            configurationOptions.AbortOnConnectFail = false;
            _multiplexer = ConnectionMultiplexer.Connect(configurationOptions);
            // _nameSuffix is not assigned yet, so these first log lines carry an empty bracket
            // prefix.
            Log("Connected");
            ValidateRedisConfiguration(_multiplexer.Configuration);
            // Runs each time the multiplexer reports a failed connection, including long after
            // construction.
            _multiplexer.ConnectionFailed += (s, e) =>
            {
                Log("Disconnected");
                throw new PilotServerException("Redis disconnected");
            };
            // The suffix must be set before SubscribeChannels, which builds every channel name
            // through GetGlobalName.
            _db = _multiplexer.GetDatabase(config.DatabaseNo);
            _nameSuffix = config.NameSuffix;
            SubscribeChannels();
        }

        private void ValidateRedisConfiguration(string configuration)
        {
            Log($"Configuration: {configuration}");
        }

        private void SubscribeChannels()
        {
            _subscriber = _multiplexer.GetSubscriber();
            // Every subscription uses pattern mode, and each handler is the receiving half of the
            // Notify method with the same name. This instance also receives its own publications,
            // so its listeners are called for events it sends.
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(CHANGESET_PROCESSED_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnChangesetProcessed);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(METADATA_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnMetadataChanged);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(PEOPLE_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnPeopleChanged);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(ORG_UNITS_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnOrgUnitsChanged);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(ACCESS_CHANGED_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnAccessChanged);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(NOTIFICATIONS_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnNotifications);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(CUSTOM_NOTIFICATIONS_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnCustomNotifications);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(MESSAGE_SENT_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnMessageSent);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(MESSAGE_TYPING_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnMessageTyping);
            _subscriber.Subscribe(new RedisChannel(DATABASE_STATE_CHANGED_CHANNEL_NAME, RedisChannel.PatternMode.Pattern), OnDatabaseStateChanged);
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME), RedisChannel.PatternMode.Pattern), OnChangesetProcessingCompleted);

            // GetGlobalName appends the suffix to the whole keyspace channel name, producing a
            // pattern such as "__keyspace@<db>__:changesets:<suffix>", which matches the suffixed
            // stream key.
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(ChangesetsStreamKeyEventsChannelName.Replace("@0__", $"@{_db.Database}__")), RedisChannel.PatternMode.Pattern), OnChangesetAdded);
            // The lock key gets the same construction: database 3 gives
            // "__keyspace@3__:changesets:lock:<suffix>", whose expired events reach
            // OnChangesetsLockKeyExpired.
            _subscriber.Subscribe(new RedisChannel(GetGlobalName(ChangesetsLockKeyEventsChannelName.Replace("@0__", $"@{_db.Database}__")), RedisChannel.PatternMode.Pattern), OnChangesetsLockKeyExpired);
        }

        public bool IsConnected()
        {
            return _multiplexer?.IsConnected ?? false;
        }

        /// <summary>
        /// Returns the next unprocessed changeset and leaves this instance holding the lock.
        /// Returns null when another caller holds the lock or when the stream has nothing after the
        /// last processed ID. A non-null result obliges the caller to call
        /// NotifyChangesetProcessingCompleted, which releases the lock and advances the stream
        /// position.
        /// </summary>
        public RedisChangesetData GetChangesetForProcessing()
        {
            if (!TryObtainLock())
            {
                return null;
            }

            var nextChangeset = GetNextChangeset();
            if (nextChangeset == null)
            {
                // An empty stream must not leave the lock held until its TTL runs out.
                _db.KeyDelete(GetGlobalName(CHANGESETS_LOCK_KEY_NAME));
                return null;
            }

            // A live source means this instance already has a changeset in flight; each manager
            // processes at most one at a time.
            if (_expiryExtenderCancellationTokenSource != null)
            {
                throw new PilotException("Redis exclusive changeset processing rule violated");
            }

            // The extender receives the stream entry ID, which its finally block stores as the
            // last processed ID.
            _expiryExtenderCancellationTokenSource = new CancellationTokenSource();
            StartLockKeyExpiryExtender(nextChangeset.Id, _expiryExtenderCancellationTokenSource.Token);

            return nextChangeset.Data;
        }

        /// <summary>
        /// Must follow a GetChangesetForProcessing that returned data; otherwise the source is null
        /// and Cancel throws NullReferenceException. Cancelling wakes the extender from its delay,
        /// and the extender's finally block then records the entry, drops the lock and trims the
        /// stream.
        /// </summary>
        public void NotifyChangesetProcessingCompleted(DatabaseAnswer<RedisDatabaseChangeResultData> data)
        {
            _expiryExtenderCancellationTokenSource.Cancel();
            // Cleared so the next GetChangesetForProcessing passes its one-at-a-time check.
            _expiryExtenderCancellationTokenSource = null;

            // Goes to every instance with this suffix, including this one, where
            // OnChangesetProcessingCompleted passes the result to the processing listeners.
            _subscriber.Publish(GetGlobalName(CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Changeset processing completed");
        }

        private void OnChangesetProcessingCompleted(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Changeset processing completed");
            var item = Deserialize<DatabaseAnswer<RedisDatabaseChangeResultData>>(value);
            GetChangesetProcessingListeners().ForEach(l => l.OnChangesetProcessingCompleted(item));
        }

        /// <summary>
        /// Registration is idempotent: == on interface references compares identity, so the same
        /// object is added only once. RemoveListener ignores listeners that were never added.
        /// </summary>
        public void AddListener(IRedisCallbackListener changesetsListener)
        {
            lock (_listenersLocker)
            {
                if (_listeners.Any(l => l == changesetsListener))
                {
                    return;
                }
                _listeners.Add(changesetsListener);
            }
        }

        public void RemoveListener(IRedisCallbackListener changesetsListener)
        {
            lock (_listenersLocker)
            {
                _listeners.Remove(changesetsListener);
            }
        }

        /// <summary>
        /// Messages listeners receive only the message sent and message typing events.
        /// </summary>
        public void AddListener(IRedisMessagesListener messagesListener)
        {
            lock (_messagesListenersLocker)
            {
                if (_messagesListeners.Any(l => l == messagesListener))
                {
                    return;
                }
                _messagesListeners.Add(messagesListener);
            }
        }

        public void RemoveListener(IRedisMessagesListener messagesListener)
        {
            lock (_messagesListenersLocker)
            {
                _messagesListeners.Remove(messagesListener);
            }
        }

        /// <summary>
        /// Changesets listeners receive only the events derived from keyspace notifications: a new
        /// stream entry and an expired lock.
        /// </summary>
        public void AddListener(IRedisChangesetsListener changesetsListener)
        {
            lock (_changesetsListenersLocker)
            {
                if (_changesetsListeners.Any(l => l == changesetsListener))
                {
                    return;
                }
                _changesetsListeners.Add(changesetsListener);
            }
        }

        public void RemoveListener(IRedisChangesetsListener changesetsListener)
        {
            lock (_changesetsListenersLocker)
            {
                _changesetsListeners.Remove(changesetsListener);
            }
        }

        /// <summary>
        /// These listeners receive the results published by NotifyChangesetProcessingCompleted.
        /// </summary>
        public void AddListener(IRedisChangesetProcessingListener changesetProcessingListener)
        {
            lock (_changesetProcessingListenersLocker)
            {
                if (_changesetProcessingListeners.Any(l => l == changesetProcessingListener))
                {
                    return;
                }
                _changesetProcessingListeners.Add(changesetProcessingListener);
            }
        }

        public void RemoveListener(IRedisChangesetProcessingListener changesetProcessingListener)
        {
            lock (_changesetProcessingListenersLocker)
            {
                _changesetProcessingListeners.Remove(changesetProcessingListener);
            }
        }

        /// <summary>
        /// These listeners receive only events from the unsuffixed database state channel.
        /// </summary>
        public void AddListener(IRedisDatabaseStateListener databaseStateListener)
        {
            lock (_databaseStateListenersLocker)
            {
                if (_databaseStateListeners.Any(l => l == databaseStateListener))
                {
                    return;
                }
                _databaseStateListeners.Add(databaseStateListener);
            }
        }

        public void RemoveListener(IRedisDatabaseStateListener databaseStateListener)
        {
            lock (_databaseStateListenersLocker)
            {
                _databaseStateListeners.Remove(databaseStateListener);
            }
        }

        /// <summary>
        /// Each getter returns a copy made under the lock. Handlers therefore call listeners
        /// outside the lock, and a listener may add or remove listeners during dispatch without
        /// changing the list being iterated.
        /// </summary>
        private List<IRedisCallbackListener> GetListeners()
        {
            lock (_listenersLocker)
            {
                return _listeners.ToList();
            }
        }

        private List<IRedisMessagesListener> GetMessagesListeners()
        {
            lock (_messagesListenersLocker)
            {
                return _messagesListeners.ToList();
            }
        }

        private List<IRedisChangesetsListener> GetChangesetsListeners()
        {
            lock (_changesetsListenersLocker)
            {
                return _changesetsListeners.ToList();
            }
        }

        private List<IRedisChangesetProcessingListener> GetChangesetProcessingListeners()
        {
            lock (_changesetProcessingListenersLocker)
            {
                return _changesetProcessingListeners.ToList();
            }
        }

        private List<IRedisDatabaseStateListener> GetDatabaseStateListeners()
        {
            lock (_databaseStateListenersLocker)
            {
                return _databaseStateListeners.ToList();
            }
        }

        /// <summary>
        /// Reads one field of the access hash; null means the object has no stored value, not that
        /// it has an empty list.
        /// </summary>
        public List<AccessRecord> GetAccessRecords(Guid objectId)
        {
            var value = _db.HashGet(GetGlobalName(ACCESS_RIGHTS_HASH_KEY_NAME), objectId.ToString());
            return !value.IsNullOrEmpty
                ? Deserialize<List<AccessRecord>>(value)
                : null;
        }

        /// <summary>
        /// Replaces the object's whole list; nothing is published here, because announcing the
        /// change is the separate job of NotifyAccessChanged.
        /// </summary>
        public void SetAccessRecords(Guid objectId, List<AccessRecord> accessRecords)
        {
            var value = Serialize(accessRecords);
            _db.HashSet(GetGlobalName(ACCESS_RIGHTS_HASH_KEY_NAME), objectId.ToString(), value);
            Log("Access records updated");
        }

        public void DeleteAccessRecords(Guid objectId)
        {
            _db.HashDelete(GetGlobalName(ACCESS_RIGHTS_HASH_KEY_NAME), objectId.ToString());
            Log("Access records deleted");
        }

        /// <summary>
        /// Null when the key is missing, so callers can tell an unset state apart from any
        /// DatabaseState value.
        /// </summary>
        public DatabaseState? GetDatabaseState()
        {
            var value = _db.StringGet(GetGlobalName(DATABASE_STATE_KEY_NAME));
            return !value.IsNullOrEmpty
                ? (DatabaseState?) Deserialize<DatabaseState>(value)
                : null;
        }

        public void SetDatabaseState(DatabaseState state)
        {
            var value = Serialize(state);
            // Stored without expiry under the suffixed key; the change itself is announced
            // separately by NotifyDatabaseStateChanged.
            _db.StringSet(GetGlobalName(DATABASE_STATE_KEY_NAME), value);
        }

        public void NotifyChangesetCreated(RedisChangesetData changeset)
        {
            var current = Serialize(changeset);
            // One field per entry, named "changeset"; GetNextChangeset reads the first field's
            // value back.
            _db.StreamAdd(GetGlobalName(CHANGESETS_STREAM_KEY_NAME), CHANGESET_PROCESSED_CHANNEL_NAME, current);
            Log("New changeset added");
        }

        public void NotifyChangesetProcessed(DChangeset data)
        {
            // Redis pub/sub does not store messages, so instances that are not subscribed at this
            // moment never see this one.
            _subscriber.Publish(GetGlobalName(CHANGESET_PROCESSED_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Changeset");
        }

        private void OnChangesetProcessed(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Changeset");
            var item = Deserialize<DChangeset>(value);
            GetListeners().ForEach(l => l.OnChangesetProcessed(item));
        }

        public void NotifyMetadataChanged(DMetadataChangeset data)
        {
            _subscriber.Publish(GetGlobalName(METADATA_CHANGED_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Metadata changed");
        }

        private void OnMetadataChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Metadata changed");
            var item = Deserialize<DMetadataChangeset>(value);
            GetListeners().ForEach(l => l.OnMetadataChanged(item));
        }

        public void NotifyOrgUnitsChanged(OrganisationUnitChangeset data)
        {
            _subscriber.Publish(GetGlobalName(ORG_UNITS_CHANGED_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Org units changed");
        }

        private void OnOrgUnitsChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Org units changed");
            var item = Deserialize<OrganisationUnitChangeset>(value);
            GetListeners().ForEach(l => l.OnOrgUnitsChanged(item));
        }
        
        public void NotifyPeopleChanged(PersonChangeset data)
        {
            _subscriber.Publish(GetGlobalName(PEOPLE_CHANGED_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"People changed");
        }

        private void OnPeopleChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"People changed");
            var item = Deserialize<PersonChangeset>(value);
            GetListeners().ForEach(l => l.OnPeopleChanged(item));
        }

        /// <summary>
        /// Only the object id is sent; the records themselves stay in the access hash.
        /// </summary>
        public void NotifyAccessChanged(Guid objectId)
        {
            _subscriber.Publish(GetGlobalName(ACCESS_CHANGED_CHANNEL_NAME), Serialize(objectId));
            LogPublishedEvent($"Access changed");
        }

        private void OnAccessChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Access changed");
            var item = Deserialize<Guid>(value);
            GetListeners().ForEach(l => l.OnAccessChanged(item));
        }

        public void NotifyNotifications(RedisNotificationData data)
        {
            _subscriber.Publish(GetGlobalName(NOTIFICATIONS_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Notifications");
        }

        private void OnNotifications(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Notifications");
            var item = Deserialize<RedisNotificationData>(value);
            GetListeners().ForEach(l => l.OnNotifications(item));
        }

        public void NotifyCustomNotification(RedisCustomNotificationData data)
        {
            _subscriber.Publish(GetGlobalName(CUSTOM_NOTIFICATIONS_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Custom notifications");
        }

        private void OnCustomNotifications(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Custom notifications");
            var item = Deserialize<RedisCustomNotificationData>(value);
            GetListeners().ForEach(l => l.OnCustomNotifications(item));
        }

        public void NotifyMessageSent(RedisMessageSentData data)
        {
            _subscriber.Publish(GetGlobalName(MESSAGE_SENT_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Message sent");
        }

        private void OnMessageSent(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Message sent");
            var item = Deserialize<RedisMessageSentData>(value);
            GetMessagesListeners().ForEach(l => l.OnMessageSent(item));
        }

        public void NotifyMessageTyping(RedisMessageTypingData data)
        {
            _subscriber.Publish(GetGlobalName(MESSAGE_TYPING_CHANNEL_NAME), Serialize(data));
            LogPublishedEvent($"Message typing");
        }

        private void OnMessageTyping(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Message typing");
            var item = Deserialize<RedisMessageTypingData>(value);
            GetMessagesListeners().ForEach(l => l.OnMessageTyping(item));
        }

        public void NotifyDatabaseStateChanged(RedisDatabaseStateData data)
        {
            // Published to the unsuffixed name, matching the subscription in SubscribeChannels.
            _subscriber.Publish(DATABASE_STATE_CHANGED_CHANNEL_NAME, Serialize(data));
            LogPublishedEvent($"Database state changed");
        }

        private void OnDatabaseStateChanged(RedisChannel channel, RedisValue value)
        {
            LogReceivedEvent($"Database state changed");
            var item = Deserialize<RedisDatabaseStateData>(value);
            GetDatabaseStateListeners().ForEach(l => l.OnDatabaseStateChanged(item));
        }

        /// <summary>
        /// The message on a keyspace channel is the event name; other events on the stream key,
        /// such as trims or deletes, are ignored here.
        /// </summary>
        private void OnChangesetAdded(RedisChannel channel, RedisValue value)
        {
            if (value.ToString() != STREAM_ADD_EVENT_NAME)
            {
                return;
            }
            LogReceivedEvent("New entry added to the changesets stream");
            // Listeners only learn that work exists; they receive no entry data and claim the
            // entry through GetChangesetForProcessing.
            GetChangesetsListeners().ForEach(l => l.OnChangesetCreated());
        }

        /// <summary>
        /// Only TTL expiry counts here; the KeyDelete used on release emits a del event and is
        /// filtered out, so listeners hear of a lock that lapsed, not one that was released
        /// normally.
        /// </summary>
        private void OnChangesetsLockKeyExpired(RedisChannel channel, RedisValue value)
        {
            if (value.ToString() != KEY_EXPIRED_EVENT_NAME)
            {
                return;
            }
            LogReceivedEvent("Changesets lock key expired");
            GetChangesetsListeners().ForEach(l => l.OnChangesetsLockExpired());
        }

        /// <summary>
        /// Example: with the key absent, INCR yields 1 and the TTL is set, so this returns true. A
        /// second caller within the TTL gets 2 and returns false, and the undo script brings the
        /// counter back to 1.
        /// </summary>
        public bool TryObtainLock()
        {
            Log($"Trying to obtain the lock...");
            // The key name goes into both KEYS and ARGV, and the script reads it from ARGV[1]; the
            // integer result is parsed from its string form.
            var res = int.Parse(_db.ScriptEvaluate(CHANGESETS_LOCK_SCRIPT,
                    new[] { new RedisKey(GetGlobalName(CHANGESETS_LOCK_KEY_NAME)) },
                    new[] { (RedisValue)GetGlobalName(CHANGESETS_LOCK_KEY_NAME), LOCK_TIMEOUT_SEC }).ToString());
            if (res == 1)
            {
                var expiry = GetExpiry();
                Log($"Lock obtained (expiry - {GetTimestamp(expiry)})");
                return true;
            }
            
            Log($"Lock is not obtained");
            // Undoes this caller's INCR so the counter does not grow with each failed attempt. If
            // the key is gone or back at 1, nothing is decremented.
            _db.ScriptEvaluate(CHANGESETS_LOCK_UNDO_SCRIPT, new[] { new RedisKey(GetGlobalName(CHANGESETS_LOCK_KEY_NAME)) });
            return false;
        }

        /// <summary>
        /// Reads the one entry after the stored last-processed ID, so the processed entry that
        /// XTRIM MINID keeps in the stream is not read again.
        /// </summary>
        private RedisChangesetMessage GetNextChangeset()
        {
            var lastProcessedChangeId = GetLastProcessedChangeId();
            if (lastProcessedChangeId == null)
            {
                Log($"Last processed change id not found, defaulting to \"{INITIAL_STREAM_ENTRY_ID}\"");
                lastProcessedChangeId = INITIAL_STREAM_ENTRY_ID;
            }
            else
            {
                Log($"Last processed change id: {lastProcessedChangeId}");
            }

            var change = GetChange(lastProcessedChangeId);
            if (change == null)
            {
                Log("No new changes in the stream, releasing lock");
                // The caller still holds the lock at this point, so it is released before null is
                // returned.
                _db.KeyDelete(GetGlobalName(CHANGESETS_LOCK_KEY_NAME));
                return null;
            }

            var id = change.Value.Id;
            Log($"Change acquired: {id}");

            // Entries written by NotifyChangesetCreated carry exactly one field; First throws on
            // an entry with none.
            var item = change.Value.Values.First();
            return new RedisChangesetMessage(id, Deserialize<RedisChangesetData>(item.Value));
        }

        /// <summary>
        /// Runs on the thread pool and returns at once; the task is reachable only through its
        /// cancellation token.
        /// </summary>
        private void StartLockKeyExpiryExtender(string changeId, CancellationToken cancellationToken)
        {
            Task.Run(async () =>
            {
                var lockLost = false;
                try
                {
                    {
                        var expiry = default(DateTime?);
                        do
                        {
                            // Waiting first means the first extension comes QUANTUM_SEC after
                            // acquisition, inside the LOCK_TIMEOUT_SEC TTL. Cancellation surfaces
                            // here as TaskCanceledException.
                            await Task.Delay(TimeSpan.FromSeconds(QUANTUM_SEC), cancellationToken);
                            expiry = ExtendExpiry();
                        } while (expiry.HasValue);
                        // The loop only exits normally when the lock key has no expiry, meaning
                        // the key is gone or no longer has a TTL. The lock is lost and may be
                        // another instance's by now, so the finally block leaves it and the
                        // changeset alone.
                        lockLost = true;
                        // Lands in the generic catch below, which logs it; finally then skips its
                        // steps because lockLost is set.
                        throw new Exception("Expiry was not extended");
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Only logged: the task ends here, so no further extensions happen after a
                    // Redis error.
                    Log($"Error: {e.Message}");
                }
                finally
                {
                    // These steps run on completion, on cancellation and on failure alike, unless
                    // the manager is being disposed or the lock was lost. The
                    // entry is recorded as processed, the lock is released, and the stream is
                    // trimmed to entries with IDs at or above changeId. The order matters: the
                    // last-processed ID is stored before the lock is dropped, so the next holder
                    // starts reading after this entry.
                    if (!_disposed && !lockLost)
                    {
                        _db.StringSet(GetGlobalName(LAST_PROCESSED_CHANGESET_KEY_NAME), changeId);
                        _db.KeyDelete(GetGlobalName(CHANGESETS_LOCK_KEY_NAME));
                        // Trace: with changeId "6-0", entries below it such as "5-0" are removed
                        // and "6-0" stays; the next read starts after "6-0".
                        _db.Execute("XTRIM", GetGlobalName(CHANGESETS_STREAM_KEY_NAME), "MINID", changeId);
                    }
                }
            });
        }

        /// <summary>
        /// Example: "changesets" with suffix "A" gives "changesets:A". The same form lets IsOwnKey
        /// recognise keys by their last segment.
        /// </summary>
        private string GetGlobalName(string localName)
        {
            return $"{localName}:{_nameSuffix}";
        }

        /// <summary>
        /// Used only in log lines; a null value prints as "none".
        /// </summary>
        private string GetTimestamp(DateTime? timestamp)
        {
            if (!timestamp.HasValue)
            {
                return "none";
            }
            return timestamp.Value.ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// StreamRead from a position returns entries whose IDs are strictly greater than it,
        /// capped at one here; an empty result, including from a missing stream, gives null.
        /// </summary>
        private StreamEntry? GetChange(string lastProcessedChangeId)
        {
            var entries = _db.StreamRead(GetGlobalName(CHANGESETS_STREAM_KEY_NAME), lastProcessedChangeId, 1);
            return entries.Any()
                ? (StreamEntry?)entries.First()
                : null;
        }

        /// <summary>
        /// Null when nothing has been recorded yet, which GetNextChangeset maps to reading from the
        /// start of the stream.
        /// </summary>
        private string GetLastProcessedChangeId()
        {
            var value = _db.StringGet(GetGlobalName(LAST_PROCESSED_CHANGESET_KEY_NAME));
            return !value.IsNullOrEmpty
                ? value.ToString()
                : null;
        }

        /// <summary>
        /// Null when the lock key is missing or has no TTL, which ExtendExpiry treats as a lost
        /// lock.
        /// </summary>
        private DateTime? GetExpiry()
        {
            return _db.KeyExpireTime(GetGlobalName(CHANGESETS_LOCK_KEY_NAME));
        }

        /// <summary>
        /// Returns the new expiry, or null when the lock is gone. If the key expires between the
        /// first read and KeyExpire, the second read is also null and the extender stops.
        /// </summary>
        private DateTime? ExtendExpiry()
        {
            Log($"Extending expiry...");
            var expiry = GetExpiry();
            Log($"Current lock expiry: {GetTimestamp(expiry)}");
            if (expiry == null)
            {
                return null;
            }

            // Extends from now, so the lock never outlives the last call by more than
            // LOCK_TIMEOUT_SEC.
            _db.KeyExpire(GetGlobalName(CHANGESETS_LOCK_KEY_NAME), TimeSpan.FromSeconds(LOCK_TIMEOUT_SEC));

            expiry = GetExpiry();
            Log($"New lock expiry: {GetTimestamp(expiry)}");
            return expiry;
        }

        private T GetKeyValue<T>(string keyName) where T : class
        {
            var value = _db.StringGet(keyName);
            return !value.IsNullOrEmpty
                ? Deserialize<T>(value)
                : null;
        }

        /// <summary>
        /// Encodes with ProtoSerializer; the resulting byte array converts implicitly to
        /// RedisValue, which is the form Publish, HashSet, StringSet and StreamAdd receive.
        /// </summary>
        public static RedisValue Serialize<T>(T item)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, item);
                stream.Position = 0;
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Inverse of Serialize; the RedisValue converts implicitly to a byte array for the stream,
        /// so T must match the type the sender serialized.
        /// </summary>
        public static T Deserialize<T>(RedisValue entry)
        {
            using (var stream = new MemoryStream(entry))
            {
                return ProtoSerializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Asks only the first server of the multiplexer for its active subscription channels and
        /// yields those whose last colon-separated segment is the suffix. The method is lazy, so
        /// the server is queried only when enumeration starts.
        /// </summary>
        public IEnumerable<string> GetChannels()
        {
            var channels = _multiplexer.GetServers().First().SubscriptionChannels().ToList();
            foreach(var c in channels)
            {
                if (IsOwnKey(c.ToString()))
                {
                    yield return c.ToString();
                }
            }
        }

        /// <summary>
        /// Every RedisType is pre-seeded with an empty list, so the result has an entry for each
        /// type and res[type] never misses. Keys are scanned on the first server for this database,
        /// and each own key costs one extra TYPE round trip.
        /// </summary>
        public IReadOnlyDictionary<RedisType, List<RedisKey>> GetKeys()
        {
            var res = new Dictionary<RedisType, List<RedisKey>>(); 
            var keys = _multiplexer.GetServers().First().Keys(_db.Database).ToList();
            foreach (RedisType type in Enum.GetValues(typeof(RedisType)))
            {
                res.Add(type, new List<RedisKey>());
            }
            foreach (var key in keys)
            {
                if (IsOwnKey(key.ToString()))
                {
                    var type = _db.KeyType(key);
                    res[type].Add(key);
                }
            }
            return res;
        }

        /// <summary>
        /// Example with suffix "A": "access:rights:A" splits into three parts ending in "A" and
        /// matches. A key with no colon is rejected before the comparison, even if it equals the
        /// suffix.
        /// </summary>
        private bool IsOwnKey(string key)
        {
            var keyParts = key.Split(':');
            if (keyParts.Length < 2)
            {
                return false;
            }
            
            return keyParts.Last() == _nameSuffix;
        }

        /// <summary>
        /// Removes every key of this suffix in this database, including the stream, the lock and
        /// the last-processed ID, with one DEL per key; keys with other suffixes stay.
        /// </summary>
        public void DeleteKeys()
        {
            var keys = GetKeys();
            DeleteKeys(keys.SelectMany(k => k.Value));
        }

        private void DeleteKeys(IEnumerable<RedisKey> keys)
        {
            foreach (var key in keys)
            {
                DeleteKey(key);
            }
        }

        private void DeleteKey(RedisKey key)
        {
            // Logs before deleting, so the line appears even if the delete fails.
            Log($"Key deleted: {key}");
            _db.KeyDelete(key);
        }

        private void Log(string message)
        {
            // Every line carries the suffix in brackets.
            _logger.Info($"[{_nameSuffix}] {message}");
        }

        private void LogReceivedEvent(string message)
        {
            Log($"Event received: {message}");
        }

        private void LogPublishedEvent(string message)
        {
            Log($"Event published: {message}");
        }

        public virtual void Dispose()
        {
            // Marked disposed before cancelling, so the extender's finally block leaves the
            // unfinished changeset unrecorded and the lock to expire.
            _disposed = true;
            _expiryExtenderCancellationTokenSource?.Cancel();
            // Disposing the multiplexer closes the connection and its subscriptions; a lock key
            // this instance holds is left to lapse through its TTL.
            _multiplexer?.Dispose();
        }
    }
}
