/*
 * Chat header: identity, name, description, creator, kind, optional last message id and UTC
 * creation date, backed by DChat.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INChat : IProvideDto<DChat>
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
