/*
 * Wraps one StackExchange.Redis multiplexer and database, and scopes every name to this instance
 * by appending ":" and a suffix taken from the config or else the database id. Streams and pub/sub
 * channels are created on first request and cached by formatted name, so repeat calls return the
 * same object. GetKeys, GetChannels and DeleteKeys act only on names IsOwnKey recognises. Dispose
 * releases cached streams and channels before the multiplexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisConnection : IRedisConnection
    {
        /// <summary>
        /// Every stream is read through this one consumer group, so connections sharing a stream
        /// split its entries among their consumer names.
        /// </summary>
        protected const string GROUP_NAME = "pilotServiceGroup";
        protected readonly string _consumerName;
        protected readonly IDatabase _db;
        protected readonly string _nameSuffix;
        
        private readonly ConnectionMultiplexer _multiplexer;
        private readonly Dictionary<string, IDisposable> _streams = new Dictionary<string, IDisposable>();
        private readonly Dictionary<string, IDisposable> _pubSubs = new Dictionary<string, IDisposable>();
        

        public RedisConnection(RedisConfig config, Guid databaseId)
        {
            var options = ConfigurationOptions.Parse(config.ConnectionString);
            // With AbortOnConnectFail off, Connect returns even when the server is unreachable and
            // the multiplexer keeps retrying in the background.
            options.AbortOnConnectFail = false;
            _multiplexer = ConnectionMultiplexer.Connect(options);
            
            _multiplexer.ConnectionFailed += ConnectionFailed;
            _consumerName = config.ConsumerName;
            _db = _multiplexer.GetDatabase(config.DatabaseNo);
            _nameSuffix = string.IsNullOrWhiteSpace(config.NameSuffix) ? databaseId.ToString() : config.NameSuffix;
        }

        /// <summary>
        /// A connection failure reported by the multiplexer is rethrown as a PilotServerException
        /// inside the event handler.
        /// </summary>
        private void ConnectionFailed(object s, ConnectionFailedEventArgs e)
        {
            throw new DataClasses.PilotServerException("Redis disconnected");
        }

        public bool IsConnected()
        {
            return _multiplexer?.IsConnected ?? false;
        }

        /// <summary>
        /// A name counts as owned only if it splits on ':' into exactly two parts and the second
        /// equals the suffix. With suffix "s", "changesets:s" matches, but "a:b:s" (three parts)
        /// and "x:t" do not, so names containing ':' are never listed or deleted.
        /// </summary>
        private bool IsOwnKey(string key)
        {
            var searchKeyItems = key.Split(':');
            if (searchKeyItems.Length != 2) 
                return false;
            if (searchKeyItems.Last() != _nameSuffix) 
                return false;
            return true;
        }

        public IEnumerable<string> GetChannels()
        {
            // Only the first configured server is asked for its active subscription channels.
            var server = _multiplexer.GetServers().First();
            var channels = server.SubscriptionChannels();
            foreach (var channel in channels)
            {
                if (IsOwnKey(channel.ToString()))
                    yield return channel.ToString();
            }
        }

        public IRedisStream<T> GetCustomStream<T>(string streamName)
        {
            streamName = FormatName(streamName);
            // A cached entry requested with a different T makes the as-cast return null.
            if(_streams.TryGetValue(streamName, out var stream))
                return stream as IRedisStream<T>;
            // The group is created from "0-0" so entries already in the stream are delivered;
            // createStream true makes the stream key if it is absent.
            if (!_db.KeyExists(streamName) || _db.StreamGroupInfo(streamName).All(x => x.Name != GROUP_NAME))
                _db.StreamCreateConsumerGroup(streamName, GROUP_NAME, "0-0", true);
            var redisStream = new RedisStream<T>(_db, streamName, _consumerName, GROUP_NAME);
            _streams.Add(streamName, redisStream);
            return redisStream;
        }

        public IRedisStream<LoggingChangesetData> GetChangesetStream()
        {
            return GetCustomStream<LoggingChangesetData>("changesets");
        }

        public void SetField<T>(string key, T item, TimeSpan? expiry = null)
        {
            _db.StringSet(FormatName(key), item.ConvertItemToJson(), expiry);
        }

        public T GetField<T>(string key)
        {
            var jsonResult = _db.StringGet(FormatName(key));
            // A missing or empty value yields default(T) without parsing.
            if (!jsonResult.IsNullOrEmpty)
                return jsonResult.ParseJsonResult<T>();
            return default(T);
        }

        public void RemoveField(string key)
        {
            _db.KeyDelete(FormatName(key));
        }

        public void DeleteKeys()
        {
            var keysGroup = GetKeys();
            var keysToRemove = keysGroup.SelectMany(k => k.Value);
            DeleteKeys(keysToRemove);
        }

        public IReadOnlyDictionary<RedisType, List<RedisKey>> GetKeys()
        {
            var result = new Dictionary<RedisType, List<RedisKey>>();
            var server = _multiplexer.GetServers().First();
            // Keys() scans the whole keyspace of this connection's database on that server; every
            // matching key then costs one extra KeyType round trip.
            var keys = server.Keys(_db.Database).ToList();
            // Every RedisType gets a list up front, so result[type] below never misses and types
            // without keys appear as empty lists.
            var redisTypes = (RedisType[]) Enum.GetValues(typeof(RedisType));
            foreach (var type in redisTypes)
            {
                result.Add(type, new List<RedisKey>());
            }
            foreach (var key in keys)
            {
                if (!IsOwnKey(key))
                    continue;
                var type = _db.KeyType(key);
                result[type].Add(key);
            }
            
            return result;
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
            _db.KeyDelete(key);
        }

        public string FormatName(string name)
        {
            return $@"{name}:{_nameSuffix}";
        }

        /// <summary>
        /// Channels unsubscribe through the multiplexer's subscriber, so the multiplexer is
        /// disposed only after them.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var stream in _streams.Values)
            {
                stream.Dispose();
            }
            foreach (var pubSub in _pubSubs.Values)
            {
                pubSub.Dispose();
            }
            _multiplexer?.Dispose();
        }

        public IRedisPubSub<T> GetCustomPubSub<T>(string pubSubName = null)
        {
            if (pubSubName == null)
            {
                // Without a name, the channel is named after typeof(T).ToString(), so all callers
                // using the same T and suffix share one channel.
                pubSubName = typeof(T).ToString();
            }

            pubSubName = FormatName(pubSubName);
            
            // Same caching as GetCustomStream: one RedisPubSub per formatted name, and a different
            // T for a cached name yields null.
            if(_pubSubs.TryGetValue(pubSubName, out var stream))
                return stream as IRedisPubSub<T>;
            
            var redisStream = new RedisPubSub<T>(_multiplexer.GetSubscriber(), pubSubName);
            _pubSubs.Add(pubSubName, redisStream);

            return redisStream;
        }
        
    }
}
