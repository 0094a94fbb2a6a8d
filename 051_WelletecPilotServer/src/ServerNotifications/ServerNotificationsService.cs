/*
 * On database removal, tells the notification registry to unregister the clients of the named
 * database, so they stop receiving notifications for it.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.ServerNotifications
{
    public class ServerNotificationsService: IServerNotificationsService, IDatabaseRemoveNotifier
    {
        private readonly INotificationServiceRegistry _notificationServiceRegistry;
        public ServerNotificationsService(INotificationServiceRegistry notificationServiceRegistry)
        {
            _notificationServiceRegistry = notificationServiceRegistry;
        }

        public void NotifyDatabaseRemoved(string databaseName)
        {
            _notificationServiceRegistry.UnregisterClients(databaseName);
        }
    }
}
