/*
 * Encodes a notification's kind as source kind times 100 plus change kind, so source 3 with change
 * 2 gives 302.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public static class NNotificationEx
    {
        public static NotificationKind GetNotificationKind(this INNotification notification) => (NotificationKind)(short)((int)notification.SourceKind * 100 + (int)notification.ChangeKind);
    }
}
