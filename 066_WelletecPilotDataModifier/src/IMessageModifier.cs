/*
 * Sends chat operations: creating group and personal chats, renaming, text messages with edit and
 * reply forms, member changes, read marks, unread counter resets, relations to objects and
 * reactions. The chat-related calls return an INChatInfo and the message calls an INMessage.
 * Member changes are returned as an IMemberChangeBuilder instead of being sent directly.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;

    public interface IMessageModifier
    {
        /// <summary>
        /// description defaults to null and chatKind to Group, so a call with only an id and a name
        /// requests a group chat.
        /// </summary>
        INChatInfo SendCreateChatMessage(Guid chatId, string name, string description = null, ChatKind chatKind = ChatKind.Group);

        INChatInfo SendCreatePersonalChatMessage(int personId);

        INChatInfo SendRenameChatMessage(INChat chat, string name, string description);

        /// <summary>
        /// The text overloads add, in turn, a caller-chosen messageId, then a read-only flag on top
        /// of it, or instead a markdown flag; the edit and reply methods have matching markdown
        /// overloads.
        /// </summary>
        INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds);

        INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds, Guid messageId);

        INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds, Guid messageId, bool isReadOnly);

        INMessage SendTextMessage(Guid chatId, string text, List<Guid> attachmentIds, bool isMarkdown);

        INMessage SendEditTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds);

        INMessage SendEditTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds, bool isMarkdown);

        INMessage SendReplyTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds);

        INMessage SendReplyTextMessage(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds, bool isMarkdown);

        /// <summary>
        /// NewMember and EditMember both take a chat id and a person id and return a builder to
        /// chain the member flags on.
        /// </summary>
        IMemberChangeBuilder NewMember(Guid chatId, int personId);

        IMemberChangeBuilder EditMember(Guid chatId, int personId);

        /// <summary>
        /// serverDateTime is optional and null by default.
        /// </summary>
        void SendChatMembersMessage(string chatName, DateTime? serverDateTime = null);

        void SendReadMessage(Guid chatId, Guid messageId);

        void SendDropUnreadCounterMessage(Guid chatId, Guid relatedMsgId);

        /// <summary>
        /// Takes any number of object ids for one chat, all with the same relation type.
        /// </summary>
        void SendAddRelationMessages(Guid chatId, IEnumerable<Guid> objectIds, ChatRelationType relationType);

        INMessage SendReactionMessage(Guid chatId, Guid messageId, IEnumerable<string> emojis);
    }
}
