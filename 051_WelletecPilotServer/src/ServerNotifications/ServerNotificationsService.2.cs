/*
 * When a database is removed, unregisters the clients registered under that database name in the
 * notification service registry. It keeps no state of its own besides that registry.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.ServerNotifications
{
    public class ServerNotificationsService : IServerNotificationsService, IDatabaseRemoveNotifier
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
