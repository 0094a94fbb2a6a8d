/*
 * Contract for one Redis connection: streams and pub/sub channels obtained by name, keyed fields
 * with optional expiry, and listing or deleting the keys and channels belonging to the connection;
 * disposing releases them all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Welletec.Pilot.RedisConnector.Dto;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisConnection : IDisposable
    {
        bool IsConnected();
        IRedisStream<T> GetCustomStream<T>(string streamName);
        IRedisStream<LoggingChangesetData> GetChangesetStream();
        IRedisPubSub<T> GetCustomPubSub<T>(string pubSubName = null);
        void SetField<T>(string key, T item, TimeSpan? expiry = null);
        T GetField<T>(string key);
        void RemoveField(string key);
        IReadOnlyDictionary<RedisType, List<RedisKey>> GetKeys();
        IEnumerable<string> GetChannels();
        void DeleteKeys();
    }
}
