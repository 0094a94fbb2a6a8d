/*
 * Change notification about an object: changeset id, title, nullable user id, time, type id,
 * NotificationKind, name and message text.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface INotification
    {
        Guid ObjectId { get; }
        long ChangesetId { get; }
        string Title { get; }
        int? UserId { get; }
        DateTime DateTime { get; }
        int TypeId { get; }
        NotificationKind ChangeKind { get; }
        string NotificationName { get; }
        string Message { get; }
    }
}
