/*
 * Base for Redis managers. It binds one StackExchange.Redis multiplexer, database and subscriber,
 * unwraps protobuf-net event envelopes, scans the keyspace for keys the subclass claims, and runs
 * outgoing publishes on a private task queue with up to three attempts each. A subclass must call
 * InitializeConnection before touching _db or _subscriber, because the constructor only stores the
 * multiplexer factory. Incoming events go onto caller-supplied queues through EnqueueEvent, which
 * logs handler exceptions instead of passing them on. Dispose raises a cancel flag that is checked
 * both at enqueue time and at run time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;

using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Pairs an async publish action with a text used only in log lines. EnqueuePub may invoke
    /// CommandAsync up to three times, so the action has to tolerate being run again.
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
        public abstract void UnsubscribeChannels();

        protected abstract void Log(string message);

        /// <summary>
        /// Supplies the text inside the hash tag, so a suffix of "abc" makes every sharded name end
        /// in "{db:abc}".
        /// </summary>
        protected abstract string NameSuffix { get; }
        /// <summary>
        /// Filter that GetKeys applies to every scanned key; only keys it accepts are returned, and
        /// therefore only those are removed by DeleteKeys.
        /// </summary>
        protected abstract bool IsOwnKey(string key);

        /// <summary>
        /// A Redis SCAN starts from cursor "0", and a returned cursor of "0" marks the end of a
        /// full iteration.
        /// </summary>
        private const string SCAN_CURSOR_BEGIN = "0";
        /// <summary>
        /// Maximum number of attempts per publish in EnqueuePub, counting the first one.
        /// </summary>
        private const int MAX_TRIES_COUNT = 3;

        protected IRedisLogger _logger;

        /// <summary>
        /// Compared with RedisEventData.SenderId so that a node skips events it published itself.
        /// </summary>
        public Guid NodeId { get; protected set; }

        protected IConnectionMultiplexer _multiplexer;
        protected IDatabase _db;
        protected ISubscriber _subscriber;

        /// <summary>
        /// Invoked once in InitializeConnection; the factory wrappers pass a closure that returns a
        /// shared multiplexer.
        /// </summary>
        private readonly Func<IConnectionMultiplexer> _getMultiplexer;

        /// <summary>
        /// Holds publish work queued by EnqueuePub and is disposed in Dispose.
        /// </summary>
        private readonly ITaskQueue _pubsQueue;
        protected readonly string _connectionString;

        /// <summary>
        /// Set by Dispose. Once it is true, new events and publishes are dropped, and work already
        /// queued returns without running.
        /// </summary>
        private bool _isCancelled;

        /// <summary>
        /// Stores settings only and opens no connection. It dereferences config.ConnectionString,
        /// so a null config or a null connection string throws here.
        /// </summary>
        protected RedisManagerBase(RedisConfig config, Func<IConnectionMultiplexer> getMultiplexer, IRedisLogger logger, Guid nodeId)
        {
            NodeId = nodeId;
            _connectionString = config.ConnectionString.ConnectionString;
            _getMultiplexer = getMultiplexer;
            _logger = logger;
            _pubsQueue = new TaskQueue();
        }

        /// <summary>
        /// Must run before any member that uses _db, _subscriber or _multiplexer. Until it runs,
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
        /// Casts the value to byte[] and deserializes it with protobuf-net, so entry must hold the
        /// raw serialized bytes of a T.
        /// </summary>
        protected static T Deserialize<T>(RedisValue entry)
        {
            using (var stream = new MemoryStream((byte[])entry))
            {
                return ProtoSerializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Unwraps a RedisEventData&lt;T&gt; envelope and calls handler with its payload, unless
        /// this node sent it or the payload is null. Deserialization errors propagate to the
        /// caller.
        /// </summary>
        protected void HandleRedisEvent<T>(RedisValue value, Action<T> handler) where T : class
        {
            var targetTypeValue = Deserialize<RedisEventData<T>>(value);

            if (targetTypeValue.SenderId == NodeId)
            {
                return; //skip own messages
            }

            if (targetTypeValue.Changeset != null)
            {
                handler(targetTypeValue.Changeset);
            }
        }

        /// <summary>
        /// The null-conditional operators let these be read before InitializeConnection and after
        /// Dispose without throwing.
        /// </summary>
        public bool IsConnected => _multiplexer?.IsConnected ?? false;
        public EndPoint[] EndPoints => _multiplexer?.GetEndPoints();

        /// <summary>
        /// Asks the server behind the database's default endpoint for its clock and returns UTC
        /// ticks, so the value comes from Redis rather than from the local machine.
        /// </summary>
        protected async Task<long> GetRedisTimeAsync()
        {
            var endpoint = await _db.IdentifyEndpointAsync();
            var serverTime = await _multiplexer.GetServer(endpoint).TimeAsync();
            return serverTime.ToUniversalTime().Ticks;
        }

        /// <summary>
        /// Deletes each key that GetKeys found, one KeyDelete round trip per key. Keys created
        /// after the scan are not touched.
        /// </summary>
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
        /// Braces form a Redis Cluster hash tag, so names ending with it map to one slot as long as
        /// no earlier brace pair appears in them. For example, NameSuffix "abc" gives "{db:abc}".
        /// </summary>
        protected string HashTag => $"{{db:{NameSuffix}}}";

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
        /// Example: name "locks" with NameSuffix "abc" gives "locks:{db:abc}".
        /// </summary>
        protected string GetShardedGlobalName(string name)
        {
            return name + ":" + HashTag;
        }

        /// <summary>
        /// Example: name "locks" with postfix "n1" gives "locks:n1:{db:abc}".
        /// </summary>
        protected string GetShardedGlobalName(string name, string postfix)
        {
            return name + ":" + postfix + ":" + HashTag;
        }

        /// <summary>
        /// Runs a whole SCAN iteration with a COUNT hint of 10 and keeps the keys that IsOwnKey
        /// accepts. A timeout or connection error retries the same cursor, and the counter resets
        /// after each good page, so only consecutive failures count. Any other error, or the 11th
        /// failure in a row, is rethrown.
        /// </summary>
        protected List<string> GetKeys()
        {
            const string SCAN = "SCAN";

            var cursor = SCAN_CURSOR_BEGIN;
            var keys = new List<string>();
            var maxTries = 10;
            while (true)
            {
                RedisResult[] scanResult;
                try
                {
                    // The reply is a two-element array: the next cursor, then this page's keys.
                    scanResult = (RedisResult[])_db.Execute(SCAN, cursor, "count", "10");
                }
                catch (Exception ex)
                {
                    if (ex is RedisTimeoutException || ex is RedisConnectionException)
                    {
                        if (maxTries > 0)
                        {
                            maxTries--;
                            continue;
                        }
                    }

                    throw;
                }

                // A null reply ends the scan and keeps the keys gathered so far.
                if (scanResult == null)
                {
                    break;
                }

                cursor = scanResult[0].ToString();

                var scanKeys = (string[])scanResult[1];

                maxTries = 10;

                if (scanKeys == null)
                {
                    break;
                }

                foreach (var key in scanKeys)
                {
                    if (IsOwnKey(key))
                    {
                        keys.Add(key);
                    }
                }

                // A page can be empty while the cursor is still non-zero, so only a cursor back at
                // "0" ends the loop.
                if (cursor == SCAN_CURSOR_BEGIN)
                {
                    break;
                }
            }

            return keys;
        }

        /// <summary>
        /// Wraps a synchronous handler for the async overload; it runs when the queue reaches it,
        /// not during this call.
        /// </summary>
        protected void EnqueueEvent(ITaskQueue queue, Action handler)
        {
            EnqueueEvent(queue, () =>
            {
                handler();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Queues the handler and returns without waiting. The cancel flag is checked both here and
        /// when the work starts, so no handler runs once Dispose has set it. A handler exception is
        /// logged and is not passed to the queue.
        /// </summary>
        protected void EnqueueEvent(ITaskQueue queue, Func<Task> handler)
        {
            if (_isCancelled)
            {
                return;
            }

            // The returned task is not awaited. Passing CancellationToken.None leaves _isCancelled
            // and the queue's own token as the only ways to skip the work.
            queue.EnqueueAsync(
                async ct =>
                {
                    if (_isCancelled || ct.IsCancellationRequested)
                    {
                        return;
                    }

                    try
                    {
                        await handler().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }, CancellationToken.None);
        }

        /// <summary>
        /// Queues pub on the private publish queue and tries CommandAsync up to MAX_TRIES_COUNT
        /// times, waiting 200 ms after each failure, including the last one. If all three attempts
        /// fail, about 600 ms of waiting pass, the errors are logged, and the publish is dropped
        /// without anything reaching the caller.
        /// </summary>
        protected void EnqueuePub(Pub pub)
        {
            if (_isCancelled)
            {
                return;
            }

            LogPubQueued(pub);

            _pubsQueue.EnqueueAsync(
                async ct =>
                {
                    if (_isCancelled || ct.IsCancellationRequested)
                    {
                        return;
                    }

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
                        catch (System.Exception ex)
                        {
                            LogPubException(pub);
                            _logger.Error(ex);
                            LogPubRetry(pub, triesCount);
                            // Uses the queue's token, so cancelling the queue during the wait
                            // throws out of the lambda instead of retrying.
                            await Task.Delay(200, ct);
                        }
                    }
                }, CancellationToken.None);
        }

        /// <summary>
        /// Raises the cancel flag first so that nothing new is queued, then disposes the publish
        /// queue and clears the connection fields. The multiplexer itself is not disposed here.
        /// </summary>
        public virtual void Dispose()
        {
            _isCancelled = true;

            ((IDisposable)_pubsQueue)?.Dispose();

            _db = null;
            _subscriber = null;
            _multiplexer = null;
        }

        /// <summary>
        /// Runs the given action on each Dispose call, so a subscription can be handed out as
        /// IDisposable.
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
