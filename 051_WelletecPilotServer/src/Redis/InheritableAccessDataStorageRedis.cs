/*
 * Keeps each object's access-record list in Redis, keyed by its Guid, by passing every read, write
 * and delete straight to the injected database manager. The constructor seeds storage from the
 * supplied function.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Redis
{
    public class InheritableAccessDataStorageRedis : IInheritableAccessDataStorage
    {
        private readonly IRedisDatabaseManager _redisManager;

        public InheritableAccessDataStorageRedis(IRedisDatabaseManager redisManager, Func<Dictionary<Guid, List<AccessRecord>>> initRecords)
        {
            _redisManager = redisManager;

            // The seeding function runs once here, and each entry is written through SetValue.
            foreach (var record in initRecords())
            {
                SetValue(record.Key, record.Value);
            }
        }

        public bool TryGetValue(Guid objId, out List<AccessRecord> value)
        {
            value = _redisManager.GetAccessRecords(objId);
            // A null result from the manager counts as no entry, so callers get false and a null
            // list.
            return value != null;
        }

        public void SetValue(Guid objId, List<AccessRecord> value)
        {
            _redisManager.SetAccessRecords(objId, value);
        }

        public void Remove(Guid obj)
        {
            _redisManager.DeleteAccessRecords(obj);
        }
    }
}
