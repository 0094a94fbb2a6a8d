/*
 * Extends the SDK automation notifier with a way to read back its notifications.
 */
using System.Collections.Generic;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Notifications
{
    public interface IAutomationNotifierExt : IAutomationNotifier
    {
        IEnumerable<AutomationNotification> GetNotifications();
    }
}
