/*
 * Shared base for the Redis managers. It holds the multiplexer, database and subscriber taken from
 * an injected getter, and it builds hash-tagged key names. It also scans and deletes the keys a
 * subclass claims, and runs incoming events and outgoing publishes as delegates on task queues.
 * Subclasses supply the key filter, channel unsubscription, name suffix and logging, and must call
 * InitializeConnection before the connection fields are used. Dispose sets a cancel flag that both
 * queued delegates check before running, so work queued earlier is skipped instead of running
 * against the nulled connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using StackExchange.Redis;
using ProtoSerializer = Welletec.Pilot.Common.ProtoSerializer;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Pairs a publish command with a description that is used only in the pub log lines. The
    /// command is a factory, so each attempt starts a fresh task.
    /// </summary>
    public class Pub
    {
        public Func<Task> CommandAsync { get; }
        public string Description { get; }

        public Pub(Func<Task> commandAsync, string description)
        {
            CommandAsync = commandAsync;
            Description = description;
        }
    }

    public abstract class RedisManagerBase : IRedisManagerBase
    {
        private const string SCAN_CURSOR_BEGIN = "0";
        private const int MAX_TRIES_COUNT = 3;

        protected IRedisLogger _logger;
        protected IConnectionMultiplexer _multiplexer;
        protected IDatabase _db;
        protected ISubscriber _subscriber;

        private readonly Func<IConnectionMultiplexer> _getMultiplexer;
        private readonly ITaskQueue _pubsQueue;
        protected readonly string _connectionString;
        private bool _isCancelled;

        public Guid NodeId { get; protected set; }

        public abstract void UnsubscribeChannels();
        protected abstract void Log(string message);
        protected abstract string NameSuffix { get; }
        protected abstract bool IsOwnKey(string key);

        protected RedisManagerBase(Common.RedisConfig config, Func<IConnectionMultiplexer> getMultiplexer, 
            IRedisLogger logger, Guid nodeId)
        {
            NodeId = nodeId;
            _connectionString = config.ConnectionString.ConnectionString;
            _getMultiplexer = getMultiplexer;
            _logger = logger;
            _pubsQueue = new TaskQueue();
        }

        /// <summary>
        /// Must run before any member that uses _db, _subscriber or _multiplexer; until then
        /// IsConnected is false and EndPoints is null.
        /// </summary>
        protected void InitializeConnection()
        {
            var multiplexer = _getMultiplexer();
            _multiplexer = multiplexer;
            _subscriber = multiplexer.GetSubscriber();
            _db = multiplexer.GetDatabase();
        }

        /// <summary>
        /// Casts the value to its raw bytes and reads them as a message of type T with
        /// ProtoSerializer.
        /// </summary>
        protected static T Deserialize<T>(RedisValue entry)
        {
            using (var ms = new MemoryStream((byte[])entry))
            {
                return ProtoSerializer.Deserialize<T>(ms);
            }
        }

        /// <summary>
        /// Drops events whose SenderId equals this manager's NodeId, so a node ignores what it
        /// published itself. The handler is called only when a changeset is present.
        /// </summary>
        protected void HandleRedisEvent<T>(RedisValue value, Action<T> handler) where T : class
        {
            var data = Deserialize<RedisEventData<T>>(value);
            if (data.SenderId == NodeId)
                return;
            if (data.Changeset != null)
                handler(data.Changeset);
        }

        public bool IsConnected => _multiplexer?.IsConnected == true;

        public EndPoint[] EndPoints => _multiplexer == null ? null : _multiplexer.GetEndPoints();

        /// <summary>
        /// Asks the server behind the database's default endpoint for its clock and returns that
        /// time as UTC ticks.
        /// </summary>
        protected async Task<long> GetRedisTimeAsync()
        {
            var endPoint = await _db.IdentifyEndpointAsync();
            var time = await _multiplexer.GetServer(endPoint).TimeAsync();
            return time.ToUniversalTime().Ticks;
        }

        public void DeleteKeys()
        {
            var keys = GetKeys();
            DeleteKeys(keys);
        }

        protected void LogReceivedEvent(string message)
        {
            Log($"Event received: {message}");
        }

        protected void LogPublishedEvent(string message)
        {
            Log($"Event published: {message}");
        }

        protected void LogPubQueued(Pub pub)
        {
            Log($"Pub queued: {pub.Description}");
        }

        protected void LogPubBegin(Pub pub)
        {
            Log($"Pub begin: {pub.Description}");
        }

        protected void LogPubEnd(Pub pub)
        {
            Log($"Pub end: {pub.Description}");
        }

        protected void LogPubException(Pub pub)
        {
            Log($"Pub exception: {pub.Description}");
        }

        protected void LogPubRetry(Pub pub, int triesCount)
        {
            Log($"Pub retry (tries count - {triesCount}): {pub.Description}");
        }

        /// <summary>
        /// Every sharded name ends in this brace hash tag, so in a cluster all such keys hash to
        /// one slot. With NameSuffix "a", GetShardedGlobalName("x") gives "x:{db:a}" and
        /// GetShardedGlobalName("x", "p") gives "x:p:{db:a}".
        /// </summary>
        protected string HashTag => "{db:" + NameSuffix + "}";

        protected string GetShardedGlobalName(string name) => $"{name}:{HashTag}";

        protected string GetShardedGlobalName(string name, string postfix) => $"{name}:{postfix}:{HashTag}";

        /// <summary>
        /// Scans only the server that owns the hash tag's slot, walking the SCAN cursor from "0"
        /// until it comes back to "0" and keeping the keys IsOwnKey accepts. A null reply or a null
        /// key page ends the scan early with the keys gathered so far.
        /// </summary>
        protected List<string> GetKeys()
        {
            var curPos = SCAN_CURSOR_BEGIN;
            var allKeys = new List<string>();
            // Up to 10 timeouts or connection errors in a row retry the same cursor. A successful
            // page resets this budget, and the 11th consecutive error is rethrown.
            var errorCount = 10;
            var server = _multiplexer.GetServer(_db.IdentifyEndpoint((RedisKey)HashTag));
            while (true)
            {

                RedisResult[] result;
                try
                {
                    result = (RedisResult[]) server.Execute("SCAN", curPos, "count", "10");
                }
                catch (Exception exception)
                when (exception is RedisTimeoutException || exception is RedisConnectionException)
                {
                    if (errorCount > 0)
                    {
                        errorCount--;
                        continue;
                    }
                    throw;
                }
                if (result == null)
                    break;
                curPos = result[0].ToString();
                var keys = (string[])result[1];
                errorCount = 10;
                if (keys == null)
                    break;

                foreach (var k in keys)
                {
                    if (IsOwnKey(k))
                        allKeys.Add(k); // тут можем получить дубликаты
                }
                if (curPos == SCAN_CURSOR_BEGIN)
                    break; // reached end
            }
            return allKeys;
        }

        /// <summary>
        /// Adapts a synchronous handler to the async overload by returning an already completed
        /// task.
        /// </summary>
        protected void EnqueueEvent(ITaskQueue queue, Action handler)
        {
            EnqueueEvent(queue, () => { handler(); return Task.CompletedTask; });
        }

        /// <summary>
        /// The cancel flag is checked both when queuing and when the delegate runs, since Dispose
        /// may come in between. Handler exceptions are logged and not rethrown.
        /// </summary>
        protected void EnqueueEvent(ITaskQueue queue, Func<Task> handler)
        {
            if (_isCancelled)
                return;
            queue.EnqueueAsync(async ct =>
            {
                if (_isCancelled || ct.IsCancellationRequested)
                    return;

                try
                {
                    await handler().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }, CancellationToken.None);
        }

        /// <summary>
        /// Runs the pub on the pub queue with up to MAX_TRIES_COUNT attempts, waiting 200 ms after
        /// each failure. For example, two failures and then a success log retry counts 1 and 2;
        /// three failures drop the pub after each one is logged.
        /// </summary>
        protected void EnqueuePub(Pub pub)
        {
            if (_isCancelled)
                return;
            LogPubQueued(pub);
            _pubsQueue.EnqueueAsync(async ct =>
            {
                if (_isCancelled || ct.IsCancellationRequested)
                    return;

                var triesCount = 0;

                while (triesCount < MAX_TRIES_COUNT)
                {
                    triesCount++;
                    try
                    {
                        LogPubBegin(pub);
                        await pub.CommandAsync().ConfigureAwait(false);
                        LogPubEnd(pub);
                        break;
                    }
                    catch (Exception e)
                    {
                        LogPubException(pub);
                        _logger.Error(e);
                        LogPubRetry(pub, triesCount);
                        // The delay follows the last failed attempt too, and a cancelled ct makes
                        // Task.Delay throw, which ends the attempts.
                        await Task.Delay(200, ct);
                    }
                }
            }, CancellationToken.None);
        }

        private void DeleteKeys(IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                DeleteKey(key);
            }
        }

        private void DeleteKey(string key)
        {
            var deleted = _db.KeyDelete(key);
            Log($"Key deleted: {key} ({deleted})");
        }

        /// <summary>
        /// Drops the references without disposing the multiplexer, so a connection obtained from
        /// the getter stays open for its other users.
        /// </summary>
        public virtual void Dispose()
        {
            _isCancelled = true;
            _pubsQueue?.Dispose();
            _db = null;
            _subscriber = null;
            _multiplexer = null;
        }

        /// <summary>
        /// Wraps an action so callers can end a subscription with a using block; each Dispose call
        /// runs the action.
        /// </summary>
        protected class DisposableSubscription : IDisposable
        {
            private readonly Action _onDispose;

            public DisposableSubscription(Action onDispose)
            {
                _onDispose = onDispose;
            }

            public void Dispose()
            {
                _onDispose();
            }
        }
    }
}
