/*
 * Turns one change within a changeset into notifications, and asynchronously returns the int ids
 * subscribed to that change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Notifications.Analyzers
{
    public interface INotificationOnChangeAnalyzer
    {
        IEnumerable<DNotification> CreateNotifications(INChange change, long changesetId);
        Task<IReadOnlyCollection<int>> GetSubscribersAsync(INChange change);
    }
}
