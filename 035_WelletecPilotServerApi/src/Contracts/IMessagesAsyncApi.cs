/*
 * Declares chat and message operations as Task-returning calls: an Open call, sending and
 * searching messages, loading chats, members and pages of messages, typing, and checking whether a
 * person is online.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Chats and messages of the signed-in person. New messages, typing and presence come back through
    /// IMessageCallback. The sync "IMessagesApi" is served over this interface.
    /// </summary>
    public interface IMessagesAsyncApi
    {
        Task OpenAsync(int maxNotificationCount, DateTime selectFromDate);
        /// <summary>
        /// Sending returns a DateTime rather than the stored message.
        /// </summary>
        Task<DateTime> SendMessageAsync(DMessage message);
        Task<DMessageSearchResult> SearchMessagesAsync(DMessageSearchDefinition searchDefinition);
        /// <summary>
        /// GetNotifiableChatsAsync and GetChatsAsync take the same arguments and differ only in
        /// returning NotifiableDChatInfo or DChatInfo; skipObjectRelated is true unless the caller
        /// passes false.
        /// </summary>
        Task<List<NotifiableDChatInfo>> GetNotifiableChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true);
        Task<List<DChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true);
        Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId);
        Task<DChatInfo> GetChatAsync(Guid chatId);
        Task<DChatInfo> GetPersonalChatAsync(int personId);
        Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId);
        Task<DMessage> GetChatCreationMessageAsync(Guid chatId);
        Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc);
        /// <summary>
        /// The overload without descendingOrder takes no order argument; both return a Tuple of the
        /// message list and an int.
        /// </summary>
        Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber);
        Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder);
        Task<DMessage> GetLastUnreadMessageAsync(Guid chatId);
        Task TypingMessageAsync(Guid chatId);
        Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize);
        /// <summary>
        /// Related chats are looked up by person, object id and ChatRelationType, and come back in
        /// the notifiable form.
        /// </summary>
        Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type);
        Task<bool> CheckIsOnlineAsync(int personId);
        Task<DMessage> GetThirdPartyMessageAsync(string thirdPartyInfo);
        Task<DMessage> GetMessageAsync(Guid messageId);
    }
}
