/*
 * Bundles the notification, admin callback, rules and Redis connection-state services into one
 * object that can be passed around as a unit; the constructor fixes four of them, while the person
 * notifier is assigned afterwards.
 */
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server.Notifications
{
    public class ClusterNotificationClasses
    {
        public INotificationService NotificationService { get; }
        public IAdminNotificationService AdminCallbackPool { get; }
        public IRulesCollection Rules { get; }
        /// <summary>
        /// The constructor leaves this null, so a caller must set it before anything reads it.
        /// </summary>
        public IPersonNotifier Notifier { get; set; }
        public IRedisConnectionStateProvider RedisConnectionStateProvider { get; }

        public ClusterNotificationClasses(INotificationService notificationService, IAdminNotificationService adminCallbackPool, IRulesCollection rules, IRedisConnectionStateProvider redisConnectionStateProvider)
        {
            NotificationService = notificationService;
            AdminCallbackPool = adminCallbackPool;
            Rules = rules;
            RedisConnectionStateProvider = redisConnectionStateProvider;
        }
    }
}
