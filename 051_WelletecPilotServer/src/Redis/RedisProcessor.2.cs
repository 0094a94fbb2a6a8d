/*
 * Wires one database to Redis with three parts: a notifier that publishes over its Redis manager,
 * a callback pool that subscribes when built, and a rules processor. Dispose ends the pool and the
 * rules processor, but does not dispose Notifier.
 */
using System;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;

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
            Notifier = new RedisNotifier(database.RedisManager);
            // The notifier passed in, not Notifier, receives incoming personal notifications.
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
