/*
 * Read-only chat header: id, name, description, creator, kind, UTC creation time and an optional
 * last message id.
 */
using System;

namespace Welletec.Pilot.Core
{
    public interface INChat :IProvideDto<DChat>
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; }
        int CreatorId { get; }
        ChatKind Type { get; }
        Guid? LastMessageId { get; }
        DateTime CreationDateUtc { get; }
    }
}
