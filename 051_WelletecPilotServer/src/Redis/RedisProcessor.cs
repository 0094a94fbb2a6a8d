/*
 * Bundles the Redis wiring for one database: an outgoing RedisNotifier, an incoming
 * RedisCallbackPool and a RedisRulesProcessor, all created in the constructor. Dispose releases
 * the callback pool and the rules processor. Notifier keeps only the Redis manager and needs no
 * disposal.
 */
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;
using System;

namespace Welletec.Pilot.Server.Redis
{
    public class RedisProcessor : IDisposable
    {
        private readonly RedisCallbackPool _redisCallbackPool;
        private readonly RedisRulesProcessor _redisRulesProcessor;

        internal RedisProcessor(
            INotificationService notificationService,
            IAdminNotificationService adminCallbackPool,
            IPersonNotifier notifier,
            IRulesContainer rules,
            IDatabase database)
        {
            // The notifier and the callback pool use the same database.RedisManager, one to
            // publish and the other to subscribe.
            Notifier = new RedisNotifier(database.RedisManager);
            _redisCallbackPool = new RedisCallbackPool(notificationService, adminCallbackPool, database, notifier);
            _redisRulesProcessor = new RedisRulesProcessor(rules, database);
        }

        public IRedisNotifier Notifier { get; }

        public void Dispose()
        {
            _redisCallbackPool.Dispose();
            _redisRulesProcessor.Dispose();
        }
    }
}
