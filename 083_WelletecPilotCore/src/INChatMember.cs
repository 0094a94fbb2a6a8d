/*
 * One person's membership in a chat, with admin, deleted and notification flags and a UTC update
 * time.
 */
using System;

namespace Welletec.Pilot.Core
{
    public interface INChatMember : IProvideDto<DChatMember>
    {
        Guid ChatId { get; }
        int PersonId { get; }
        bool IsAdmin { get; }
        bool IsDeleted { get; }
        bool IsNotifiable { get; }
        DateTime DateUpdatedUtc { get; }
    }
}
