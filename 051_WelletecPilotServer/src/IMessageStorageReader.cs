/*
 * Declares the contracts for chat and message storage. IMessageStorageReader groups the queries
 * for chats, members, messages and third-party message lookups and is disposable. IMessageStorage
 * adds the writes, such as recording a recipient, marking messages sent or read and updating
 * chats, members and relations, and also inherits the transaction and common storage interfaces.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IMessageStorage : IMessageStorageReader, ITransactionStorage, ICommonMessageStorage
    {
        void AddMessagePerson(DMessagePerson messagePerson, Guid chatId, bool markAsUnread, DateTime messageDateTime);
        void SetMessagePersonSent(Guid messageId, int personId);
        void SetMessagePersonRead(Guid messageId, int personId);
        void UpdateChat(DChat chat);
        void UpdateChatMember(DChatMember chatMember);
        void UpdateChatRelation(DChatRelation relation, Guid chatId);
        void SetAllIsSent(int personId, DateTime selectFromDate);
        void SaveThirdPartyInfo(string dataThirdPartyInfo, Guid messageId);
        void MarkAllAsRead(Guid chatId, int personId, DateTime readTillDate);
    }

    /// <summary>
    /// Because the reader extends IDisposable, every IMessageStorage implementation is disposable
    /// as well.
    /// </summary>
    public interface IMessageStorageReader : IDisposable
    {
        List<DChatInfo> LoadChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated);
        DChatInfo LoadChat(Guid chatId, int personId);
        DChatInfo LoadPersonalChat(int personId, int currentPersonId);
        int GetMessagesCount(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null,
            MessageType? type = null);
        List<DMessage> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount);
        List<DMessage> GetUnsentMessages(int personId, DateTime fromDate);
        DChat SelectChat(Guid id);
        List<DChatMember> GetChatMembers(Guid chatId, DateTime fromDateUtc, bool withDeleted = false, bool withViewers = false);        
        /// <summary>
        /// This overload takes only the chat id and returns person ids as ints; the other returns
        /// full DChatMember records filtered by date and by the deleted and viewer flags.
        /// </summary>
        List<int> GetChatMembers(Guid chatId);
        IEnumerable<DMessage> GetRelatedMessages(Guid messageId);
        DChatMember GetChatMember(Guid chatId, int personId);
        DMessage GetLastUnreadMessage(Guid chatId, int personId);
        DMessage GetChatCreationMessage(Guid chatId);
        List<DMessage> GetMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc,
            int pageSize);
        List<DChatInfo> GetRelatedChats(int personId, Guid objectId, ChatRelationType type);
        bool CheckIfUserInChat(int personId, Guid chatId);
        DMessage LoadMessage(Guid messageId);
        Guid SelectThirdPartyMessage(string thirdPartyInfo);
    }
    
}
