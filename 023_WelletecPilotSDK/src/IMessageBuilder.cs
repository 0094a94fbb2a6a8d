/*
 * Fluent chat message builder. CreateMessage starts a message of a given type for a chat, and
 * later calls add text, chat creation data, relations or member changes. Message exposes the
 * result.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK
{
    public interface IMessageBuilder
    {
        IChatMessage Message { get; }
        IMessageBuilder CreateMessage(MessageType type, Guid chatId);
        IMessageBuilder AddText(string text);
        IMessageBuilder AddText(string text, bool isReadOnly);
        IMessageBuilder AddChatCreationData(string name, string description, ChatKind type);
        IMessageBuilder AddChatRelation(ChatRelationType relationType, Guid objectId);
        IMessageBuilder AddChatMemberData(int personId, bool isNotifiable, bool isAdmin);
        IMessageBuilder DeleteChatMember(int personId);
    }
}
