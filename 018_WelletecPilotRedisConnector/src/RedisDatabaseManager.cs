/*
 * Connects a node to one Redis database in a cluster. It publishes domain events as
 * protobuf-serialized RedisEventData envelopes tagged with NodeId on sharded pub/sub channels, and
 * hands received events to listener lists through task queues, one per listener category.
 * Initialize must run before anything else: it opens the connection, checks the
 * keyspace-notification setting, and then subscribes every handler, while UnsubscribeChannels
 * removes the same registrations. The class also keeps shared state in Redis: TTL keys that record
 * which handler id owns a supported command, written through Lua scripts so the check and the
 * write happen together, and per-node sets of online person ids that a hash points to and a
 * background loop keeps alive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using StackExchange.Redis;
using RedisConfig = Welletec.Pilot.Common.RedisConfig;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Most Notify methods wrap their publish in a Pub and pass it to EnqueuePub instead of
    /// publishing inline. The settings and file-archive-writable notifications publish directly
    /// without awaiting, and the person-state methods await their publish inside a lock.
    /// </summary>
    public class RedisDatabaseManager : RedisManagerBase, IRedisDatabaseManager
    {
        /// <summary>
        /// Prefix for the per-command keys, each combined with a command name by
        /// GetShardedGlobalName. The stored value is the owning handler's Guid as a string.
        /// </summary>
        private const string SUPPORTED_API_COMMANDS_STRING_KEY_NAME = "supported:api:commands";
        /// <summary>
        /// Hash with one field per node, keyed by NodeId as a string. Each value is a Guid naming
        /// the Redis set that holds that node's online person ids.
        /// </summary>
        private const string PERSON_STATE_HASH_KEY_NAME = "person:state";

        /// <summary>
        /// Base channel names. Each channel is opened as RedisChannel.Sharded over
        /// GetShardedGlobalName of the name, and each has an On handler wired in SubscribeChannels
        /// with the same name mapping.
        /// </summary>
        private const string CHANGESET_PROCESSED_CHANNEL_NAME = "changeset";
        private const string CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME = "changeset:processed";
        private const string SERVER_COMMANDS_RESULT_CHANNEL_NAME = "server:commands:result";
        private const string SERVER_COMMANDS_INVOKE_CHANNEL_NAME = "server:commands:invoke";
        private const string SERVER_COMMANDS_REGISTER_HANDLER_CHANNEL_NAME = "server:commands:register:handler";
        private const string METADATA_CHANGED_CHANNEL_NAME = "metadata:changed";
        private const string PERSON_STATE_CHANGED_CHANNEL_NAME = "person:state:changed";
        private const string PEOPLE_CHANGED_CHANNEL_NAME = "people:changed";
        private const string ORG_UNITS_CHANGED_CHANNEL_NAME = "org:units:changed";
        private const string NOTIFICATIONS_CHANNEL_NAME = "notifications";
        private const string CUSTOM_NOTIFICATIONS_CHANNEL_NAME = "custom:notifications";
        private const string SETTINGS_CHANGED_CHANNEL_NAME = "settings:changed";
        private const string RULE_ADDED_CHANNEL_NAME = "rule:added";
        private const string RULE_MATCHED_CHANNEL_NAME = "rules:matched";
        private const string MESSAGE_SENT_CHANNEL_NAME = "message:sent";
        private const string MESSAGE_TYPING_CHANNEL_NAME = "message:typing";
        private const string FILE_ARCHIVE_ADDED_CHANNEL_NAME = "filearchive:changed:added";
        private const string FILE_ARCHIVE_DELETED_CHANNEL_NAME = "filearchive:changed:deleted";
        private const string FILE_ARCHIVE_IS_WRITABLE_CHANNEL_NAME = "filearchive:changed:writable";

        /// <summary>
        /// A person set lives 60 s unless renewed. The loop renews it every 30 s, so a running node
        /// refreshes each set twice per window, and a stopped node's set lapses at most 60 s after
        /// its last renewal.
        /// </summary>
        private const int PERSON_ONLINE_STATE_EXPIRY_SEC = 60;
        private const int QUANTUM_PERSON_ONLINE_STATE_EXPIRY_REFRESH_SEC = 30;

        /// <summary>
        /// State of the single expiry-refresh loop. It is tied to one set id and is replaced when
        /// the set id changes or the previous loop has finished.
        /// </summary>
        private CancellationTokenSource _onlinePersonExpiryCancellationTokenSource;
        private Task _onlinePersonExpiryTask;
        private Guid _onlinePersonExpirySetId;
        private readonly string _dbId;
        private readonly string _clusterId;

        /// <summary>
        /// Listener lists are immutable and replaced atomically in Subscribe, so a dispatch walks
        /// the list as it was when captured. Several event kinds (changesets, metadata, people, org
        /// units, notifications, settings, rule matches) share _callbackEventsQueue.
        /// </summary>
        private ImmutableList<IRedisCallbackListener> _callbackListeners = ImmutableList<IRedisCallbackListener>.Empty;
        private readonly ITaskQueue _callbackEventsQueue = new TaskQueue();

        private ImmutableList<IRedisMessagesListener> _messagesListeners = ImmutableList<IRedisMessagesListener>.Empty;
        private readonly ITaskQueue _messagesEventsQueue = new TaskQueue();

        private ImmutableList<IRedisChangesetsListener> _changesetsListeners = ImmutableList<IRedisChangesetsListener>.Empty;

        private ImmutableList<IRedisChangesetProcessingListener> _changesetProcessingListeners =
            ImmutableList<IRedisChangesetProcessingListener>.Empty;

        /// <summary>
        /// Queue for changeset-processing-completed dispatches.
        /// </summary>
        private readonly ITaskQueue _changesetProcessingEventsQueue = new TaskQueue();

        private ImmutableList<IRedisRulesListener> _rulesListeners = ImmutableList<IRedisRulesListener>.Empty;

        private readonly ITaskQueue _rulesEventsQueue = new TaskQueue();

        private ImmutableList<IRedisCommandApiResultListener> _commandApiResultListeners =
            ImmutableList<IRedisCommandApiResultListener>.Empty;

        /// <summary>
        /// Shared by command results, command invocations and handler-registration events.
        /// </summary>
        private readonly ITaskQueue _commandApiEventsQueue = new TaskQueue();

        private ImmutableList<IRedisCommandApiInvokeListener> _commandApiInvokeListeners =
            ImmutableList<IRedisCommandApiInvokeListener>.Empty;


        private ImmutableList<IRedisCommandApiHandlerRegistered> _commandApiHandlerRegisteredListeners =
            ImmutableList<IRedisCommandApiHandlerRegistered>.Empty;

        private ImmutableList<IRedisFileArchiveListener> _fileArchiveListeners =
            ImmutableList<IRedisFileArchiveListener>.Empty;

        /// <summary>
        /// Shared by the added, deleted and writable file-archive events.
        /// </summary>
        private readonly ITaskQueue _fileArchiveEventsQueue = new TaskQueue();

        private ImmutableList<IRedisPersonOnlineStateListener> _personOnlineStateListeners =
            ImmutableList<IRedisPersonOnlineStateListener>.Empty;

        private readonly ITaskQueue _personOnlineStateEventsQueue = new TaskQueue();

        /// <summary>
        /// Serializes NotifyPersonOnlineAsync and NotifyPersonOfflineAsync on this instance. The
        /// hash read, set-id creation and set update therefore never interleave, and expiry-loop
        /// state is only changed while holding it.
        /// </summary>
        private readonly AsyncLock _personStateLock = new AsyncLock();

        /// <summary>
        /// TTL applied to supported-command keys by SetSupportedCommand and
        /// RefreshSupportedCommand. It defaults to one minute and derived classes may reassign it.
        /// </summary>
        public TimeSpan ExpirationTimeout { get; protected set; } = TimeSpan.FromMinutes(1);

        /// <summary>
        /// The database id as a string and the cluster id form NameSuffix and the prefix of every
        /// log line.
        /// </summary>
        protected RedisDatabaseManager(RedisConfig config, Func<IConnectionMultiplexer> getMultiplexer, IRedisLogger logger, Guid nodeId)
            : base(config, getMultiplexer, logger, nodeId)
        {
            _dbId = config.DatabaseId.ToString();
            _clusterId = config.ClusterId;
        }

        /// <summary>
        /// Order matters: the check runs Redis commands, so the connection must exist first, and
        /// subscriptions come last. A failed configuration check only writes a log line and does
        /// not stop the subscriptions.
        /// </summary>
        public void Initialize()
        {
            InitializeConnection();
            ValidateRedisConfiguration();
            SubscribeChannels();
            Log($"Node id = {NodeId}");
        }

        /// <summary>
        /// For example, cluster "c1" with database 3 gives "c1:3".
        /// </summary>
        protected override string NameSuffix => $"{_clusterId}:{_dbId}";

        /// <summary>
        /// Each handler decodes the payload through HandleRedisEvent and hands listener work to a
        /// queue, so the Redis callback itself does not run listener code.
        /// </summary>
        private void SubscribeChannels()
        {
            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(CHANGESET_PROCESSED_CHANNEL_NAME)), OnChangesetProcessed);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME)),
                OnChangesetProcessingCompleted);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_RESULT_CHANNEL_NAME)), OnServerCommandProcessed);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_INVOKE_CHANNEL_NAME)), OnServerCommandInvokeRequested);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_REGISTER_HANDLER_CHANNEL_NAME)),
                OnServerCommandHandlerRegistered);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(METADATA_CHANGED_CHANNEL_NAME)), OnMetadataChanged);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(PERSON_STATE_CHANGED_CHANNEL_NAME)), OnPersonStateChanged);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(PEOPLE_CHANGED_CHANNEL_NAME)), OnPeopleChanged);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(ORG_UNITS_CHANGED_CHANNEL_NAME)), OnOrgUnitsChanged);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(NOTIFICATIONS_CHANNEL_NAME)), OnNotification);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(CUSTOM_NOTIFICATIONS_CHANNEL_NAME)), OnCustomNotification);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(RULE_ADDED_CHANNEL_NAME)), OnRuleAdded);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(RULE_MATCHED_CHANNEL_NAME)), OnRuleMatched);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(MESSAGE_SENT_CHANNEL_NAME)), OnMessageSent);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(MESSAGE_TYPING_CHANNEL_NAME)), OnMessageTyping);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_ADDED_CHANNEL_NAME)), OnFileArchiveAdded);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_DELETED_CHANNEL_NAME)), OnFileArchiveDeleted);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_IS_WRITABLE_CHANNEL_NAME)), OnFileArchiveIsWritable);

            _subscriber.Subscribe(RedisChannel.Sharded(GetShardedGlobalName(SETTINGS_CHANGED_CHANNEL_NAME)), OnSettingsChangeNotification);
        }

        /// <summary>
        /// Each call must pass the same channel and the same method as SubscribeChannels. Delegates
        /// made from the same instance method compare equal, so these calls match the earlier
        /// registrations.
        /// </summary>
        public override void UnsubscribeChannels()
        {
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(CHANGESET_PROCESSED_CHANNEL_NAME)), OnChangesetProcessed);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME)), OnChangesetProcessingCompleted);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_RESULT_CHANNEL_NAME)), OnServerCommandProcessed);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_INVOKE_CHANNEL_NAME)), OnServerCommandInvokeRequested);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_REGISTER_HANDLER_CHANNEL_NAME)), OnServerCommandHandlerRegistered);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(METADATA_CHANGED_CHANNEL_NAME)), OnMetadataChanged);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(PERSON_STATE_CHANGED_CHANNEL_NAME)), OnPersonStateChanged);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(PEOPLE_CHANGED_CHANNEL_NAME)), OnPeopleChanged);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(ORG_UNITS_CHANGED_CHANNEL_NAME)), OnOrgUnitsChanged);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(NOTIFICATIONS_CHANNEL_NAME)), OnNotification);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(CUSTOM_NOTIFICATIONS_CHANNEL_NAME)), OnCustomNotification);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(RULE_ADDED_CHANNEL_NAME)), OnRuleAdded);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(RULE_MATCHED_CHANNEL_NAME)), OnRuleMatched);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(MESSAGE_SENT_CHANNEL_NAME)), OnMessageSent);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(MESSAGE_TYPING_CHANNEL_NAME)), OnMessageTyping);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_ADDED_CHANNEL_NAME)), OnFileArchiveAdded);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_DELETED_CHANNEL_NAME)), OnFileArchiveDeleted);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_IS_WRITABLE_CHANNEL_NAME)), OnFileArchiveIsWritable);
            _subscriber.Unsubscribe(RedisChannel.Sharded(GetShardedGlobalName(SETTINGS_CHANGED_CHANNEL_NAME)), OnSettingsChangeNotification);
        }

        /// <summary>
        /// Broadcasts that this node handles commandName. Receivers pass it to the
        /// handler-registered listeners in OnServerCommandHandlerRegistered.
        /// </summary>
        public void NotifyCommandHandlerRegistered(string commandName)
        {
            var eventData = new RedisEventData<string>(NodeId, commandName);

            var pub = new Pub(() => _subscriber.PublishAsync(
                RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_REGISTER_HANDLER_CHANNEL_NAME)),
                Serialize(eventData)), $"Command handler registered  {commandName}");

            EnqueuePub(pub);
        }

        /// <summary>
        /// Writes the owner unconditionally with the ExpirationTimeout TTL. Unlike
        /// RefreshSupportedCommand, it replaces another handler's claim.
        /// </summary>
        public void SetSupportedCommand(string commandName, Guid handlerId)
        {
            _db.StringSet(GetShardedGlobalName(SUPPORTED_API_COMMANDS_STRING_KEY_NAME, commandName), handlerId.ToString(), ExpirationTimeout, false);
        }

        /// <summary>
        /// Returns false with Guid.Empty when the key is missing or expired, or when its value does
        /// not parse as a Guid.
        /// </summary>
        public bool IsCommandSupported(string commandName, out Guid handlerId)
        {
            RedisValue value = _db.StringGet(GetShardedGlobalName(SUPPORTED_API_COMMANDS_STRING_KEY_NAME, commandName));
            if (value != RedisValue.Null && Guid.TryParse((string)value, out handlerId))
            {
                return true;
            }

            handlerId = Guid.Empty;
            return false;
        }

        /// <summary>
        /// The script runs as one unit, so the read and the write cannot be split by another
        /// client. If the key holds this handler's id, its TTL is reset to ARGV[2] ms (60000 for
        /// the one-minute default) and 1 is returned. If the key is absent, it is claimed with that
        /// TTL and 1 is returned. If it holds another id, 0 is returned and nothing changes.
        /// </summary>
        public bool RefreshSupportedCommand(string commandName, Guid handlerId)
        {
            string key = GetShardedGlobalName(SUPPORTED_API_COMMANDS_STRING_KEY_NAME, commandName);

            long result = (long)_db.ScriptEvaluate(@"
                local current = redis.call('GET', KEYS[1]);
                if current == ARGV[1] then
                    redis.call('PEXPIRE', KEYS[1], ARGV[2]);
                    return 1
                elseif not current then
                    redis.call('SET', KEYS[1], ARGV[1], 'PX', ARGV[2]);
                    return 1
                else
                    return 0
                end",
                new[] { (RedisKey)key },
                new RedisValue[] { handlerId.ToString(), (long)ExpirationTimeout.TotalMilliseconds });

            return result != 0;
        }

        /// <summary>
        /// Deletes the key only if it still holds this handler's id, so a claim another handler has
        /// taken since is left alone. Returns true when DEL removed the key.
        /// </summary>
        public bool RemoveSupportedCommand(string commandName, Guid handlerId)
        {
            string key = GetShardedGlobalName(SUPPORTED_API_COMMANDS_STRING_KEY_NAME, commandName);
            long result = (long)_db.ScriptEvaluate(
                "if redis.call('GET', KEYS[1]) == ARGV[1] then return redis.call('DEL', KEYS[1]) else return 0 end",
                new[] { (RedisKey)key }, new RedisValue[] { handlerId.ToString() });

            return result != 0;
        }

        /// <summary>
        /// Adds personId to this node's online set and announces the change. The first call finds
        /// no hash field, creates a new set id and stores it. Later calls reuse that id because the
        /// hash field has no TTL, even after the set itself has expired.
        /// </summary>
        public async Task NotifyPersonOnlineAsync(int personId, string databaseName)
        {
            using (await _personStateLock.LockAsync())
            {
                string personHashKey = GetShardedGlobalName(PERSON_STATE_HASH_KEY_NAME);
                
                RedisValue stateSetIdRedisValue = await _db.HashGetAsync(personHashKey, NodeId.ToString());

                Guid setId;
                if (stateSetIdRedisValue.IsNullOrEmpty)
                {
                    setId = Guid.NewGuid();
                    await _db.HashSetAsync(personHashKey, NodeId.ToString(), setId.ToString());
                }
                else
                {
                    // The field holds a Guid string written by the branch above; Guid.Parse throws
                    // if it holds anything else.
                    setId = Guid.Parse((string)stateSetIdRedisValue);
                }

                string personSetKey = GetShardedGlobalName(setId.ToString());
                // Adding an id already in the set changes nothing, but the TTL below is still
                // renewed.
                await _db.SetAddAsync(personSetKey, personId);
                await _db.KeyExpireAsync(personSetKey, TimeSpan.FromSeconds(PERSON_ONLINE_STATE_EXPIRY_SEC));

                // Starts or keeps the 30 s refresh loop for this set so the 60 s TTL does not
                // lapse while people stay online.
                EnsureExpiryLoopRunning(setId);

                var redisEvent = new RedisEventData<PersonStateChange>(NodeId, new PersonStateChange
                {
                    PersonId = personId,
                    IsOnline = true,
                    DatabaseName = databaseName
                });

                // Awaited inside the lock, so this node's online and offline events are published
                // in call order.
                await _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(PERSON_STATE_CHANGED_CHANNEL_NAME)), Serialize(redisEvent));

                LogPublishedEvent($"Person is online ({personId})");
            }
        }

        /// <summary>
        /// Called only under _personStateLock. It returns early when a loop for this set id is
        /// still running. Otherwise it cancels any previous loop and starts one for setId, for
        /// example after the previous loop ended because its set was deleted.
        /// </summary>
        private void EnsureExpiryLoopRunning(Guid setId)
        {
            if (_onlinePersonExpirySetId == setId &&
                _onlinePersonExpiryTask != null &&
                !_onlinePersonExpiryTask.IsCompleted)
            {
                return;
            }

            // The previous loop disposes its own source when it ends, so Cancel can throw
            // ObjectDisposedException. That exception is ignored.
            try { _onlinePersonExpiryCancellationTokenSource?.Cancel(); }
            catch (ObjectDisposedException) { }

            var cts = new CancellationTokenSource();
            _onlinePersonExpiryCancellationTokenSource = cts;
            _onlinePersonExpirySetId = setId;
            // The task is stored but not awaited; the loop catches its own exceptions and logs
            // them.
            _onlinePersonExpiryTask = RunOnlinePersonHashExpiryAsync(setId, cts);
        }

        /// <summary>
        /// Every 30 s it resets the set's TTL to 60 s. KeyExpireAsync returns false once the key is
        /// gone (emptied by the offline path or lapsed), which ends the loop; the next online call
        /// then sees a completed task and starts a new loop.
        /// </summary>
        private async Task RunOnlinePersonHashExpiryAsync(Guid setId, CancellationTokenSource cts)
        {
            var token = cts.Token;
            try
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromSeconds(QUANTUM_PERSON_ONLINE_STATE_EXPIRY_REFRESH_SEC), token);
                    // Covers cancellation that arrives just as the delay completes, before another
                    // expire call is sent.
                    token.ThrowIfCancellationRequested();

                    var keyExpireResult = await _db.KeyExpireAsync(
                        GetShardedGlobalName(setId.ToString()),
                        TimeSpan.FromSeconds(PERSON_ONLINE_STATE_EXPIRY_SEC));

                    if (!keyExpireResult)
                        break;
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Reached only when this loop's own token was cancelled. Any other failure goes to
                // the general catch and is logged with the exception.
                Log($"Person state expiry refresh task canceled");
            }
            catch (Exception ex)
            {
                Log($"Person state expiry refresh failed (node {NodeId})");
                _logger.Error(ex);
            }
            finally
            {
                // The loop owns cts and disposes it on every exit path. That is why callers that
                // cancel it catch ObjectDisposedException.
                cts.Dispose();
            }
        }

        /// <summary>
        /// Removes personId from this node's set and deletes the set once it is empty. That
        /// deletion makes the refresh loop's next expire call fail and stop. The hash field is
        /// kept, and the offline event is published even when this node has no hash field.
        /// </summary>
        public async Task NotifyPersonOfflineAsync(int personId, string databaseName)
        {
            using (await _personStateLock.LockAsync())
            {
                RedisValue stateSetIdRedisValue = await _db.HashGetAsync(GetShardedGlobalName(PERSON_STATE_HASH_KEY_NAME), NodeId.ToString());

                if (!stateSetIdRedisValue.IsNullOrEmpty)
                {
                    Guid setId = Guid.Parse((string)stateSetIdRedisValue);
                    string setKey = GetShardedGlobalName(setId.ToString());

                    await _db.SetRemoveAsync(setKey, personId);

                    if (await _db.SetLengthAsync(setKey) == 0)
                    {
                        await _db.KeyDeleteAsync(setKey);
                    }
                }

                var redisEvent = new RedisEventData<PersonStateChange>(NodeId, new PersonStateChange
                {
                    PersonId = personId,
                    IsOnline = false,
                    DatabaseName = databaseName
                });

                await _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(PERSON_STATE_CHANGED_CHANNEL_NAME)), Serialize(redisEvent));

                LogPublishedEvent($"Person is offline ({personId})");
            }
        }

        /// <summary>
        /// Builds the union of person ids across every node listed in the hash, and prunes hash
        /// fields whose set is empty or expired. It runs synchronously and outside
        /// _personStateLock. A person online on two nodes appears once because the result is a
        /// HashSet.
        /// </summary>
        public HashSet<int> GetOnlinePersonList()
        {
            string personHashKey = GetShardedGlobalName(PERSON_STATE_HASH_KEY_NAME);
            HashEntry[] hashEntry = _db.HashGetAll(personHashKey);

            var personIds = new HashSet<int>();
            foreach (var keyValuePair in hashEntry)
            {
                // The hash value is the set id written by NotifyPersonOnlineAsync, and it names
                // the set to read.
                var nodeId = keyValuePair.Value;
                RedisValue[] ids = _db.SetMembers(GetShardedGlobalName(nodeId.ToString()));

                if (ids.Length == 0)
                {
                    // Deleted in one script only if the entry still holds this set id and the set
                    // is still empty, so a concurrent online call on that node is not lost.
                    _db.ScriptEvaluate(
                        "if redis.call('HGET', KEYS[1], ARGV[1]) == ARGV[2] and redis.call('SCARD', KEYS[2]) == 0 then return redis.call('HDEL', KEYS[1], ARGV[1]) else return 0 end",
                        new[] { (RedisKey)personHashKey, (RedisKey)GetShardedGlobalName(nodeId.ToString()) },
                        new RedisValue[] { keyValuePair.Name, nodeId });
                }

                foreach (var id in ids)
                { 
                    // Members were added as ints by SetAddAsync, so the explicit int conversion
                    // restores them.
                    personIds.Add((int) id);
                }
            }

            return personIds;
        }

        /// <summary>
        /// The publish is queued through EnqueuePub, and the string is the label passed with it.
        /// </summary>
        public void NotifyChangesetProcessed(DChangeset data)
        {
            var redisEvent = new RedisEventData<DChangeset>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(CHANGESET_PROCESSED_CHANNEL_NAME)), Serialize(redisEvent)),
                $"Changeset processed ({data.Identity})");

            EnqueuePub(pub);
        }

        /// <summary>
        /// Decoded changesets go to every callback listener on _callbackEventsQueue.
        /// </summary>
        private void OnChangesetProcessed(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<DChangeset>(value, data =>
            {
                LogReceivedEvent($"Changeset processed ({data.Identity})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnChangesetProcessedAsync(data));
            });
        }

        /// <summary>
        /// Announces that processing of a changeset has finished. Receivers use the
        /// changeset-processing listeners, not the callback listeners.
        /// </summary>
        public void NotifyChangesetProcessingCompleted(DChangesetData data)
        {
            var redisEvent = new RedisEventData<DChangesetData>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(CHANGESET_PROCESSING_COMPLETED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Changeset processing completed ({data.Identity})");

            EnqueuePub(pub);
        }

        private void OnChangesetProcessingCompleted(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<DChangesetData>(value, data =>
            {
                LogReceivedEvent($"Changeset processing completed ({data.Identity})");

                InvokeListeners(_changesetProcessingEventsQueue, _changesetProcessingListeners, l => l.OnChangesetProcessingCompletedAsync(data));
            });
        }

        /// <summary>
        /// Hands the request id, payload and result to command-result listeners so they can match
        /// them to an earlier invoke with the same RequestId.
        /// </summary>
        private void OnServerCommandProcessed(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisCommandApiResultData>(value, data =>
            {
                LogReceivedEvent($"Server command processed ({data.RequestId})");

                InvokeListeners(_commandApiEventsQueue, _commandApiResultListeners, l => l.OnServerCommandProcessed(data.RequestId, data.Data, data.Result));
            });
        }

        /// <summary>
        /// Passes the command name, request id and payload to invoke listeners; it shares the
        /// command-API queue with results and registrations.
        /// </summary>
        private void OnServerCommandInvokeRequested(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisCommandApiInvokeData>(value, data =>
            {
                LogReceivedEvent($"Server command invoke request received ({data.RequestId})");

                InvokeListeners(_commandApiEventsQueue, _commandApiInvokeListeners,
                    l => l.OnServerCommandInvoked(data.CommandName, data.RequestId, data.Data));
            });
        }

        private void OnServerCommandHandlerRegistered(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<string>(value, data =>
            {
                LogReceivedEvent($"Server command handler registered ({data}");

                InvokeListeners(_commandApiEventsQueue, _commandApiHandlerRegisteredListeners, l => l.OnServerCommandHandlerRegistered(data));
            });
        }

        /// <summary>
        /// The requestId correlates this result with the NotifyServerCommandInvoked call that
        /// carried the same id.
        /// </summary>
        public void NotifyServerCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            var command = new RedisCommandApiResultData(requestId, data, result);

            var redisEvent = new RedisEventData<RedisCommandApiResultData>(NodeId, command);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_RESULT_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Server command published ({requestId})");

            EnqueuePub(pub);
        }

        /// <summary>
        /// Broadcasts a command invocation. Nodes that receive it get it through
        /// OnServerCommandInvokeRequested, and the response comes back on the result channel under
        /// the same requestId.
        /// </summary>
        public void NotifyServerCommandInvoked(string commandName, Guid requestId, byte[] data)
        {
            var command = new RedisCommandApiInvokeData(commandName, requestId, data);

            var redisEvent = new RedisEventData<RedisCommandApiInvokeData>(NodeId, command);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(SERVER_COMMANDS_INVOKE_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Server command invoke requested ({requestId})");

            EnqueuePub(pub);
        }

        /// <summary>
        /// The metadata Version is used only in the label; the whole changeset is published.
        /// </summary>
        public void NotifyMetadataChanged(DMetadataChangeset data)
        {
            var eventData = new RedisEventData<DMetadataChangeset>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(METADATA_CHANGED_CHANNEL_NAME)),
                Serialize(eventData)), $"Metadata changed ({data.Version})");

            EnqueuePub(pub);
        }

        private void OnMetadataChanged(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<DMetadataChangeset>(value, data =>
            {
                LogReceivedEvent($"Metadata changed ({data.Version})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnMetadataChanged(data));
            });
        }

        /// <summary>
        /// Unlike the other handlers, it logs nothing and dispatches to the person-state listeners
        /// on their own queue.
        /// </summary>
        private void OnPersonStateChanged(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<PersonStateChange>(value, data =>
            {
                InvokeListeners(_personOnlineStateEventsQueue, _personOnlineStateListeners, l => l.OnPersonStateChanged(data));
            });
        }

        /// <summary>
        /// The queued publish is labelled with LastChangeId; receivers dispatch to callback
        /// listeners.
        /// </summary>
        public void NotifyOrgUnitsChanged(OrganisationUnitChangeset data)
        {
            var redisEvent = new RedisEventData<OrganisationUnitChangeset>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(ORG_UNITS_CHANGED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Org units changed (last change id - {data.LastChangeId})");

            EnqueuePub(pub);
        }

        private void OnOrgUnitsChanged(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<OrganisationUnitChangeset>(value, data =>
            {
                LogReceivedEvent($"Org units changed (last change id - {data.LastChangeId})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnOrgUnitsChangedAsync(data));
            });
        }

        /// <summary>
        /// Same pattern as org units: a queued publish, with receivers dispatching through the
        /// callback listeners' async method.
        /// </summary>
        public void NotifyPeopleChanged(PersonChangeset data)
        {
            var redisEvent = new RedisEventData<PersonChangeset>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(PEOPLE_CHANGED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"People changed (last change id - {data.LastChangeId})");

            EnqueuePub(pub);
        }

        private void OnPeopleChanged(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<PersonChangeset>(value, data =>
            {
                LogReceivedEvent($"People changed (last change id - {data.LastChangeId})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnPeopleChangedAsync(data));
            });
        }

        /// <summary>
        /// data.Changeset must be non-null, because its ChangesetId is read for the label before
        /// anything is queued.
        /// </summary>
        public void NotifyNotification(RedisNotificationData data)
        {
            var redisEvent = new RedisEventData<RedisNotificationData>(NodeId, data);

            var pub = new Pub(async () =>
                {
                    await _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(NOTIFICATIONS_CHANNEL_NAME)),
                        Serialize(redisEvent));
                },
                $"Notification ({data.Changeset.ChangesetId})");

            EnqueuePub(pub);
        }

        private void OnNotification(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisNotificationData>(value, data =>
            {
                LogReceivedEvent($"Notification ({data.Changeset.ChangesetId})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnNotification(data));
            });
        }

        /// <summary>
        /// Queued publish; receivers hand the payload to callback listeners' OnCustomNotification.
        /// </summary>
        public void NotifyCustomNotification(RedisCustomNotificationData data)
        {
            var redisEvent = new RedisEventData<RedisCustomNotificationData>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(CUSTOM_NOTIFICATIONS_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Custom notification ({data.Name})");

            EnqueuePub(pub);
        }

        /// <summary>
        /// Publishes directly rather than through EnqueuePub. The method returns without awaiting
        /// the publish and logs as soon as the call is issued.
        /// </summary>
        public void NotifySettingsChangeNotification(RedisSettingChangeNotificationData data)
        {
            var redisEvent = new RedisEventData<RedisSettingChangeNotificationData>(NodeId, data);

            _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(SETTINGS_CHANGED_CHANNEL_NAME)),
                Serialize(redisEvent));

            LogPublishedEvent($"Settings change ({data.SettingsChange.Identity})");
        }

        /// <summary>
        /// Public, unlike the other handlers. Settings changes go to callback listeners on the
        /// shared callback queue.
        /// </summary>
        public void OnSettingsChangeNotification(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisSettingChangeNotificationData>(value, data =>
            {
                LogReceivedEvent($"Custom notification ({data.SettingsChange.Identity})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnSettingsChangeNotification(data));
            });
        }

        private void OnCustomNotification(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisCustomNotificationData>(value, data =>
            {
                LogReceivedEvent($"Custom notification ({data.Name})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnCustomNotification(data));
            });
        }

        /// <summary>
        /// Receivers send added rules to the rules listeners on _rulesEventsQueue, whereas matched
        /// rules go to callback listeners.
        /// </summary>
        public void NotifyRuleAdded(DRule rule)
        {
            var redisEvent = new RedisEventData<DRule>(NodeId, rule);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(RULE_ADDED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Rule added ({rule.Id})");

            EnqueuePub(pub);
        }

        private void OnRuleAdded(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<DRule>(value, data =>
            {
                LogReceivedEvent($"Rule added ({data.Id})");

                InvokeListeners(_rulesEventsQueue, _rulesListeners, l => l.OnRuleAddedAsync(data));
            });
        }

        public void NotifyRuleMatched(RedisRuleData data)
        {
            var redisEvent = new RedisEventData<RedisRuleData>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(RULE_MATCHED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Rule matched ({data.RuleId})");

            EnqueuePub(pub);
        }

        private void OnRuleMatched(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisRuleData>(value, data =>
            {
                LogReceivedEvent($"Rule matched ({data.RuleId})");

                InvokeListeners(_callbackEventsQueue, _callbackListeners, l => l.OnRuleMatched(data));
            });
        }

        /// <summary>
        /// Only the added event carries the record and name; deleted and writable events fill in
        /// just FileArchiveId.
        /// </summary>
        public void NotifyFileArchiveAdded(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            var file = new FileArchiveChangedNotification { FileArchiveId = faId, FileArchiveName = faName, FaRecord = faRecord };
            var redisEvent = new RedisEventData<FileArchiveChangedNotification>(NodeId, file);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_ADDED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"File archive added ({faId})");

            EnqueuePub(pub);
        }

        private void OnFileArchiveAdded(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<FileArchiveChangedNotification>(value, data =>
            {
                LogReceivedEvent($"File archive added ({data.FileArchiveId})");

                InvokeListeners(_fileArchiveEventsQueue, _fileArchiveListeners,
                    l => l.OnFileArchiveAddedAsync(data.FileArchiveId, data.FaRecord, data.FileArchiveName));
            });
        }

        public void NotifyFileArchiveDeleted(Guid faId)
        {
            var file = new FileArchiveChangedNotification { FileArchiveId = faId };
            var redisEvent = new RedisEventData<FileArchiveChangedNotification>(NodeId, file);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_DELETED_CHANNEL_NAME)),
                Serialize(redisEvent)), $"File archive deleted ({faId})");

            EnqueuePub(pub);
        }

        private void OnFileArchiveDeleted(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<FileArchiveChangedNotification>(value, data =>
            {
                LogReceivedEvent($"File archive deleted ({data.FileArchiveId})");

                InvokeListeners(_fileArchiveEventsQueue, _fileArchiveListeners, l => l.OnFileArchiveDeletedAsync(data.FileArchiveId));
            });
        }

        /// <summary>
        /// Publishes directly, without EnqueuePub, and does not await the returned task.
        /// </summary>
        public void NotifyFileArchiveIsWritable(Guid faId)
        {
            var file = new FileArchiveChangedNotification { FileArchiveId = faId };
            var redisEvent = new RedisEventData<FileArchiveChangedNotification>(NodeId, file);

            _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(FILE_ARCHIVE_IS_WRITABLE_CHANNEL_NAME)),
                Serialize(redisEvent));

            LogReceivedEvent($"File archive set to writable ({faId})");
        }

        private void OnFileArchiveIsWritable(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<FileArchiveChangedNotification>(value, data =>
            {
                LogReceivedEvent($"File archive set to writable ({data.FileArchiveId})");

                InvokeListeners(_fileArchiveEventsQueue, _fileArchiveListeners, l => l.OnFileArchiveIsWritableAsync(data.FileArchiveId));
            });
        }

        public void NotifyMessageSent(RedisMessageSentData data)
        {
            var redisEvent = new RedisEventData<RedisMessageSentData>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(MESSAGE_SENT_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Message sent ({data.Message.Id})");

            EnqueuePub(pub);
        }

        /// <summary>
        /// Adapts a synchronous listener call to the async overload by returning a completed task
        /// after it runs.
        /// </summary>
        private void InvokeListeners<TListener>(ITaskQueue queue, ImmutableList<TListener> listeners, Action<TListener> action)
        {
            InvokeListeners(queue, listeners, l =>
            {
                action(l);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Enqueues one work item that calls each listener in turn and awaits each one before the
        /// next. The listeners argument is the list captured when the event arrived, so later
        /// Subscribe calls do not affect this dispatch. An exception from one listener is logged
        /// and the rest still run: with three listeners where the second throws, the third is still
        /// called.
        /// </summary>
        private void InvokeListeners<TListener>(ITaskQueue queue, ImmutableList<TListener> listeners, Func<TListener, Task> func)
        {
            EnqueueEvent(queue, async () =>
            {
                foreach (var l in listeners)
                {
                    try
                    {
                        await func(l);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            });
        }

        private void OnMessageSent(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisMessageSentData>(value, data =>
            {
                LogReceivedEvent($"Message sent ({data.Message.Id})");

                // The queued method reads _messagesListeners when it runs, not when it is
                // enqueued, so a listener subscribed in between does receive this event.
                EnqueueEvent(_messagesEventsQueue, () => OnMessageSentAsync(data));
            });
        }

        private async Task OnMessageSentAsync(RedisMessageSentData data)
        {
            foreach (var l in _messagesListeners)
            {
                try
                {
                    await l.OnMessageSentAsync(data);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Typing events share the messages queue with sent messages, so the two are dispatched
        /// through one queue.
        /// </summary>
        public void NotifyMessageTyping(RedisMessageTypingData data)
        {
            var redisEvent = new RedisEventData<RedisMessageTypingData>(NodeId, data);

            var pub = new Pub(() => _subscriber.PublishAsync(RedisChannel.Sharded(GetShardedGlobalName(MESSAGE_TYPING_CHANNEL_NAME)),
                Serialize(redisEvent)), $"Message typing ({data.ChatId} - {data.PersonId})");

            EnqueuePub(pub);
        }

        private void OnMessageTyping(RedisChannel channel, RedisValue value)
        {
            HandleRedisEvent<RedisMessageTypingData>(value, data =>
            {
                LogReceivedEvent($"Message typing ({data.ChatId} - {data.PersonId})");

                InvokeListeners(_messagesEventsQueue, _messagesListeners, l => l.OnMessageTyping(data));
            });
        }

        /// <summary>
        /// CONFIG GET returns a two-element array of setting name and value. The check passes only
        /// if the value contains the letters A, K and E, as in "AKE"; an empty value fails. Either
        /// way the result is only logged.
        /// </summary>
        private void ValidateRedisConfiguration()
        {
            var redisResult = (RedisValue[])_db.Execute("CONFIG", "GET", "notify-keyspace-events");
            var key = redisResult?[0];
            var config = redisResult?[1].ToString();

            if (config != null && config.Contains("A") && config.Contains("K") && config.Contains("E"))
            {
                Log($"Redis config - Ok ({key} = {config})");
            }
            else
            {
                Log($"Redis config - Error: Keyspace notifications are disabled ({key} = {config}). " +
                    "Notifications can be enabled using the \"notify-keyspace-events\" setting in the redis.conf file or via the CONFIG SET command (at least \"AKE\" value should be set), " +
                    "additional info: https://redis.io/docs/manual/keyspace-notifications/");
            }
        }

        /// <summary>
        /// Ordinal suffix match against ":" plus HashTag; for example, "x:{HashTag}" matches while
        /// "x:{HashTag}:y" does not.
        /// </summary>
        protected override bool IsOwnKey(string key)
        {
            return key.EndsWith($":{HashTag}", StringComparison.Ordinal);
        }

        /// <summary>
        /// Prefixes every message with cluster and database, as in "[c1:3] Node id = ...".
        /// </summary>
        protected sealed override void Log(string message)
        {
            _logger.Info($"[{_clusterId}:{_dbId}] {message}");
        }

        /// <summary>
        /// Serializes the whole envelope, including the sender NodeId, with protobuf. ToArray
        /// returns every written byte, and the byte array converts implicitly to a RedisValue.
        /// </summary>
        private static RedisValue Serialize<T>(RedisEventData<T> item)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                ProtoSerializer.Serialize(stream, item);
                stream.Position = 0;
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Cancels and releases the refresh loop first, ignoring a source the loop has already
        /// disposed. It then disposes the listed queues and finally the base connection.
        /// </summary>
        public override void Dispose()
        {
            try { _onlinePersonExpiryCancellationTokenSource?.Cancel(); }
            catch (ObjectDisposedException) { }

            _onlinePersonExpiryCancellationTokenSource?.Dispose();
            _onlinePersonExpiryCancellationTokenSource = null;

            _callbackEventsQueue.Dispose();
            _messagesEventsQueue.Dispose();
            _rulesEventsQueue.Dispose();
            _commandApiEventsQueue.Dispose();
            _fileArchiveEventsQueue.Dispose();
            _personOnlineStateEventsQueue.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The listener is appended, so duplicates are allowed. Disposing the returned subscription
        /// removes the first matching entry, so a listener added twice needs two disposals. Each
        /// Subscribe overload below follows this pattern for its own list.
        /// </summary>
        public IDisposable Subscribe(IRedisFileArchiveListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                    ImmutableInterlocked.Update(ref _fileArchiveListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _fileArchiveListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Person-state listeners are called from OnPersonStateChanged with each online or offline
        /// change.
        /// </summary>
        public IDisposable Subscribe(IRedisPersonOnlineStateListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _personOnlineStateListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _personOnlineStateListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Callback listeners receive changesets, metadata, people, org units, notifications,
        /// custom notifications, settings changes and rule matches.
        /// </summary>
        public IDisposable Subscribe(IRedisCallbackListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                    ImmutableInterlocked.Update(ref _callbackListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _callbackListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Messages listeners receive sent-message and typing events.
        /// </summary>
        public IDisposable Subscribe(IRedisMessagesListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _messagesListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _messagesListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        public IDisposable Subscribe(IRedisChangesetsListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _changesetsListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _changesetsListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Rules listeners receive rule-added events on their own queue.
        /// </summary>
        public IDisposable Subscribe(IRedisRulesListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _rulesListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _rulesListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Result listeners receive OnServerCommandProcessed calls for published command results.
        /// </summary>
        public IDisposable Subscribe(IRedisCommandApiResultListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _commandApiResultListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _commandApiResultListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Invoke listeners receive command invocations published by any node, including this one.
        /// </summary>
        public IDisposable Subscribe(IRedisCommandApiInvokeListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _commandApiInvokeListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _commandApiInvokeListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Handler-registered listeners receive the command names announced by
        /// NotifyCommandHandlerRegistered.
        /// </summary>
        public IDisposable Subscribe(IRedisCommandApiHandlerRegistered listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _commandApiHandlerRegisteredListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _commandApiHandlerRegisteredListeners, l => l.Add(listener));
            return disposableSubscription;
        }

        /// <summary>
        /// Changeset-processing listeners receive OnChangesetProcessingCompletedAsync calls on
        /// their own queue.
        /// </summary>
        public IDisposable Subscribe(IRedisChangesetProcessingListener listener)
        {
            var disposableSubscription = new DisposableSubscription(() =>
                ImmutableInterlocked.Update(ref _changesetProcessingListeners, l => l.Remove(listener)));
            ImmutableInterlocked.Update(ref _changesetProcessingListeners, l => l.Add(listener));
            return disposableSubscription;
        }
    }
}
