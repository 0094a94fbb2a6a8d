/*
 * Stores a list of access records for each object in Redis, one key per object id, formed from
 * "AccessRecord:" followed by the Guid.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server
{
    public class InheritableAccessDataStorageRedis : IInheritableAccessDataStorage
    {
        private readonly IRedisConnection _redisConnection;
        /// <summary>
        /// initRecords is called once here, and every entry it returns is written to Redis,
        /// overwriting any list already stored for the same id.
        /// </summary>
        public InheritableAccessDataStorageRedis(IRedisConnection redisConnection, Func<Dictionary<Guid, List<AccessRecord>>> initRecords)
        {
            _redisConnection = redisConnection;
            foreach (var record in initRecords())
            {
                SetValue(record.Key, record.Value);
            }
        }

        public bool TryGetValue(Guid objId, out List<AccessRecord> value)
        {
            // The Guid is formatted in its default hyphenated 36-character form after the
            // "AccessRecord:" prefix. A null result is reported as not found.
            value = _redisConnection.GetField<List<AccessRecord>>(string.Format("{0}:{1}", "AccessRecord", objId));
            return value != null;
        }

        public void SetValue(Guid objId, List<AccessRecord> value)
        {
            _redisConnection.SetField(string.Format("{0}:{1}", "AccessRecord", objId), value);
        }

        public void Remove(Guid obj)
        {
            _redisConnection.RemoveField(string.Format("{0}:{1}", "AccessRecord", obj));
        }
    }
}
