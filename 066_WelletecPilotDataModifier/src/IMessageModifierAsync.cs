/*
 * Task-returning counterpart of IMessageModifier, with the same operations, overloads and
 * defaults, each awaited instead of returning directly. It does not inherit IMessageModifier, so
 * an implementation of one is not usable as the other.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public interface IMessageModifierAsync
    {
        /// <summary>
        /// The defaults match the synchronous version: no description and a group chat.
        /// </summary>
        Task<INChatInfo> SendCreateChatMessageAsync(
            Guid chatId, 
            string name, 
            string description = null, 
            ChatKind chatKind = ChatKind.Group);

        Task<INChatInfo> SendCreatePersonalChatMessageAsync(int personId);

        Task<INChatInfo> SendRenameChatMessageAsync(INChat chat, string name, string description);

        /// <summary>
        /// The four text overloads differ only by the extra messageId, isReadOnly or isMarkdown
        /// arguments, as in the synchronous interface.
        /// </summary>
        Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds);

        Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, Guid messageId);

        Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, Guid messageId, bool isReadOnly);

        Task<INMessage> SendTextMessageAsync(Guid chatId, string text, List<Guid> attachmentIds, bool isMarkdown);

        Task<INMessage> SendEditTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds);

        Task<INMessage> SendEditTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds, bool isMarkdown);

        Task<INMessage> SendReplyTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds);

        Task<INMessage> SendReplyTextMessageAsync(Guid chatId, Guid messageId, string newText, List<Guid> attachmentIds, bool isMarkdown);

        /// <summary>
        /// Not asynchronous: the member builder is returned at once and its setters chain
        /// synchronously.
        /// </summary>
        IMemberChangeBuilder NewMember(Guid chatId, int personId);

        IMemberChangeBuilder EditMember(Guid chatId, int personId);

        /// <summary>
        /// Completes with no result; serverDateTime defaults to null.
        /// </summary>
        Task SendChatMembersMessageAsync(string chatName, DateTime? serverDateTime = null);

        Task SendReadMessageAsync(Guid chatId, Guid messageId);

        Task SendDropUnreadCounterMessageAsync(Guid chatId, Guid relatedMsgId);

        Task SendAddRelationMessagesAsync(Guid chatId, IEnumerable<Guid> objectIds, ChatRelationType relationType);

        /// <summary>
        /// Completes with an INMessage for the reaction, given any number of emoji strings.
        /// </summary>
        Task<INMessage> SendReactionMessageAsync(Guid chatId, Guid messageId, IEnumerable<string> emojis);
    }
}
