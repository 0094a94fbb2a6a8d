/*
 * Consumes a Redis stream through a consumer group on a background task that starts in the
 * constructor and loops until its token is cancelled. Each pass claims long-idle entries, reruns
 * this consumer's stale pending entries or else reads one new entry, and notifies listeners before
 * acknowledging it. Unacknowledged entries come back, so a listener can see an entry more than
 * once. Subscribe restarts a stopped loop, and removing the last listener cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisStream<T> : IRedisStream<T>, IDisposable
    {
        protected readonly IDatabase _redisDatabase;
        private CancellationTokenSource _tokenSource;

        private readonly int _maxTimePending;
        private readonly int _autoClaimTime;
        
        public string StreamName { get; }
        public readonly string ConsumerName;
        public readonly string GroupName;
        private readonly ConcurrentHashSet<IRedisListener<T>> _listeners = new ConcurrentHashSet<IRedisListener<T>>();
     

        public RedisStream(IDatabase redisDatabase, string streamName, string consumerName, string groupName, int? maxTimePending = null)
        {
            _redisDatabase = redisDatabase;
            StreamName = streamName;
            // A blank consumer name falls back to the OS user name, so processes under the same
            // account share one consumer identity and pending list.
            ConsumerName = string.IsNullOrWhiteSpace(consumerName) ? Environment.UserName : consumerName;
            GroupName = groupName;
            // Defaults are 20000 ms before this consumer's own pending entries are reread and
            // 25000 ms before entries idle at any consumer are claimed.
            _maxTimePending = maxTimePending ?? (int)TimeSpan.FromSeconds(20).TotalMilliseconds;
            _autoClaimTime = _maxTimePending + (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
            ListenStream();
        }

        public void Push(T item)
        {
           
            // Writes one field/value pair built from the proto-encoded item and the stream name;
            // ProcessResult decodes entries with ParseProtoResult.
            _redisDatabase.StreamAdd(StreamName, item.ConvertItemToProto<T>(), StreamName);
        }

        public void Subscribe(IRedisListener<T> listener)
        {
            // When the loop was cancelled (no listeners remained), the next new listener starts a
            // fresh loop and token.
            if(!IsListening)
                ListenStream();
            _listeners.TryAdd(listener);
        }

        public void UnSubscribe(IRedisListener<T> listener)
        {
            _listeners.TryRemove(listener);
            if (!_listeners.Any())
                StopListenStream();
        }

        /// <summary>
        /// True only while a token source exists and is not cancelled, which is already the case
        /// after construction, before any listener subscribes.
        /// </summary>
        public bool IsListening => !_tokenSource?.IsCancellationRequested ?? false;

        private void ListenStream()
        {
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;
            var streamPosition = new StreamPositionTemp();

            Task.Run(async () =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        // Connection and timeout errors are swallowed and the loop tries again;
                        // any other exception ends the task while IsListening stays true.
                        try
                        {
                            // Moves entries idle longer than _autoClaimTime at any consumer,
                            // scanning from id 0, over to this consumer.
                            await _redisDatabase.StreamAutoClaimAsync(StreamName, GroupName, ConsumerName, _autoClaimTime, 0);
                            // If this consumer's oldest pending entry has idled past
                            // _maxTimePending, the next read uses the stream beginning, which
                            // returns this consumer's pending entries instead of new ones.
                            var pending = _redisDatabase.StreamPendingMessages(StreamName, GroupName, 1, ConsumerName);
                            if (pending.Any())
                            {
                                var item = pending.First();
                                if (item.IdleTimeInMilliseconds >_maxTimePending) // условие проверки, не запросить ли заново записи с начала
                                {
                                    streamPosition.SetValue(StreamPosition.Beginning);    
                                }
                            }
                            var results = await _redisDatabase.StreamReadGroupAsync(StreamName, GroupName, ConsumerName, streamPosition.Value, 1);
                            if (results.Any())
                            {
                                var result = results.First();
                                try
                                {
                                    ProcessResult(result);
                                }
                                catch (Exception)
                                {
                                    // Unacknowledged entry stays pending and is redelivered later.
                                }
                            }
                        }
                        catch (Exception e) when (e is RedisConnectionException || e is RedisTimeoutException  )
                        {
                        }
                    }
                }, token);
        }

        protected virtual void ProcessResult(StreamEntry entry)
        {
            // Without listeners the entry is left pending so it is redelivered later.
            if (!_listeners.Any())
                return;
            var item = entry.ParseProtoResult<T>();
            NotifyListeners(item);

            // Acknowledgement comes only after every listener has returned; if one throws, the
            // entry stays pending and is redelivered to all listeners.
            _redisDatabase.StreamAcknowledge(StreamName, GroupName, entry.Id);
        }

        /// <summary>
        /// Gives derived classes the same decoding that ProcessResult uses.
        /// </summary>
        protected T ParseEntry(StreamEntry entry)
        {
            return entry.ParseProtoResult<T>();
        }

        private void NotifyListeners(T item)
        {
            foreach (var listener in _listeners)
            {
                listener.Notify(item);
            }
        }
        

        /// <summary>
        /// Cancelling stops the loop only between passes, because the token is not passed to the
        /// Redis calls.
        /// </summary>
        private void StopListenStream()
        {
            _tokenSource?.Cancel();
        }

        public void Dispose()
        {
            StopListenStream();
            _tokenSource?.Dispose();
        }

        
        /// <summary>
        /// One-shot read position: a value given to SetValue is returned once, after which reads
        /// fall back to "&gt;", meaning entries never yet delivered to the group. For example,
        /// after SetValue(Beginning) the first Value returns Beginning and the next returns "&gt;".
        /// </summary>
        private class StreamPositionTemp
        {
            private string _temporaryValue;
            private const string DEFAULT_VALUE = ">";
            public string Value
            {
                get
                {
                    if (!(string.IsNullOrWhiteSpace(_temporaryValue)))
                    {
                        var value = _temporaryValue;
                        _temporaryValue = null;
                        return value;
                    }

                    return DEFAULT_VALUE;
                }
            }

            public void SetValue(string value)
            {
                _temporaryValue = value;
            }
        }
    }
}
