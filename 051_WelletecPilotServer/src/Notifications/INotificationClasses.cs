/*
 * Bundles the notification and admin notification services, the rules container, a Redis
 * connection state provider and a person notifier, which is the only settable property.
 */
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Notifications
{
    public interface INotificationClasses
    {
        INotificationService NotificationService { get; }

        IAdminNotificationService AdminNotificationService { get; }

        Rules.IRulesContainer Rules { get; }

        IPersonNotifier Notifier { get; set; }

        IRedisConnectionStateProvider RedisConnectionStateProvider { get; }
    }
}
