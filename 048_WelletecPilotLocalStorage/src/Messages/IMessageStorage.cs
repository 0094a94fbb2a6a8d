/*
 * Disposable local store for chats and messages. It holds messages loaded in date windows, chats
 * and their members, unread counters, unsent messages, chat relations to objects, and a stored
 * last message date.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    interface IMessageStorage : IDisposable
    {
        void AddMessage(DMessage message);
        void UpdateMessage(DMessage message);
        INMessage SelectMessage(Guid messageId);
        /// <summary>
        /// Loads a chat's messages between two UTC dates, capped by maxNumber; descendingOrder
        /// defaults to true.
        /// </summary>
        IEnumerable<INMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder = true);
        IEnumerable<DMessage> LoadUnsentMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber);
        /// <summary>
        /// skipObjectRelated defaults to true here, while SearchChats requires it explicitly.
        /// </summary>
        IEnumerable<INChatInfo> LoadChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true);
        INChatInfo LoadChat(Guid chatId);
        INChatInfo LoadPersonalChat(int personId, int currentPersonId);
        IEnumerable<INChatInfo> SearchChats(int personId, IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated);
        /// <summary>
        /// Unread counter updates take the message itself, and the increment and decrement forms
        /// also take an isMention flag.
        /// </summary>
        void IncrementUnreadCountAndUpdate(DMessage message, bool isMention);
        void DecrementUnreadCountAndUpdate(DMessage message, bool isMention);
        void DropUnreadCountAndUpdate(DMessage message);
        /// <summary>
        /// withUnreadCount defaults to false, so callers must pass true to include the unread
        /// count.
        /// </summary>
        void UpdateChatInfo(INChatInfo info, bool withUnreadCount = false);
        void UpdateChatMember(DChatMember chatMember);
        /// <summary>
        /// withDeleted defaults to false.
        /// </summary>
        List<DChatMember> GetChatMembers(Guid chatId, DateTime fromDateUtc, bool withDeleted = false);

        /// <summary>
        /// The unsent queue can be read whole, added to one message at a time, and trimmed by
        /// message id.
        /// </summary>
        IEnumerable<INMessage> LoadAllUnsentMessages();
        void AddUnsentMessage(INMessage message);
        void DeleteMessageFromUnsent(Guid messageId);
        void MarkAsRejected(INMessage message);
        IEnumerable<DMessage> LoadRelatedMessages(Guid messageId, MessageType? type = null);
        void UpdateChatRelation(DChatRelation relation, Guid chatId);
        IEnumerable<INChatInfo> LoadRelatedChats(Guid objectId, ChatRelationType type, int personId);
        DMessage LoadFirstUnreadMessage(Guid chatId, int personId);
        List<DMessage> LoadMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, bool descendingOrder = true);
        bool CheckIsMember(Guid chatId, int personId);
        /// <summary>
        /// The getter and setter share one DateTime value, named for the server message date.
        /// </summary>
        DateTime GetLastMessageDate();
        void SetLastMessageDate(DateTime messageServerDate);
    }
}
