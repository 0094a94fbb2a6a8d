/*
 * One person's membership in a chat, keyed by chat Guid and person id, with admin, deleted,
 * notifiable and viewer-only flags and a UTC update time.
 */
using System;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChatMember
    {
        Guid ChatId { get; }
        int PersonId { get; }
        bool IsAdmin { get; }
        bool IsDeleted { get; }
        bool IsNotifiable { get; }
        DateTime DateUpdatedUtc { get; }
        bool IsViewerOnly { get; }
    }
}
