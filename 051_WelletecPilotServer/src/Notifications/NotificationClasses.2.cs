/*
 * Bundles the notification services, the rules container and the Redis connection-state provider
 * into one INotificationClasses object, filled in through the constructor.
 */
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server.Notifications
{
    public class NotificationClasses: INotificationClasses
    {
        public INotificationService NotificationService { get; }
        public IAdminNotificationService AdminNotificationService { get; }
        public IRulesContainer Rules { get; }
        /// <summary>
        /// Notifier is the only settable member and the constructor never sets it, so it stays null
        /// until something assigns it.
        /// </summary>
        public IPersonNotifier Notifier { get; set; }

        public IRedisConnectionStateProvider RedisConnectionStateProvider { get; }

        public NotificationClasses(INotificationService notificationService, IAdminNotificationService adminNotificationService, 
            IRulesContainer rules, IRedisConnectionStateProvider redisConnectionStateProvider)
        {
            NotificationService = notificationService;
            AdminNotificationService = adminNotificationService;
            Rules = rules;
            RedisConnectionStateProvider = redisConnectionStateProvider;
        }
    }
}
