/*
 * Membership linking ChatId and PersonId, with admin, deleted, notifiable and viewer-only flags
 * and a UTC update time, both as Dto and Clone.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INChatMember : IProvideDto<DChatMember>, IClonableTo<DChatMember>
    {
        Guid ChatId { get; }

        int PersonId { get; }

        bool IsAdmin { get; }

        bool IsDeleted { get; }

        bool IsNotifiable { get; }

        bool IsViewerOnly { get; }

        DateTime DateUpdatedUtc { get; }
    }
}
