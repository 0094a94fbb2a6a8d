/*
 * Read-only view of a chat: Guid, name, creator id, ChatKind, description, UTC creation time and a
 * nullable Guid of its last message.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChat
    {
        Guid Id { get; }
        string Name { get; }
        int CreatorId { get; }
        ChatKind Type { get; }
        Guid? LastMessageId { get; }
        DateTime CreationDateUtc { get; }
        string Description { get; }
    }
}
