/*
 * Lists the same operations as IMessagesAsyncApi, member for member, with each result returned
 * directly instead of in a Task. Adding or changing a member therefore means doing the same in
 * both interfaces.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The synchronous form of IMessagesAsyncApi, as the server serves it (method X runs XAsync).
    /// </summary>
    public interface IMessagesApi
    {
        void Open(int maxNotificationCount, DateTime selectFromDate);
        DateTime SendMessage(DMessage message);
        DMessageSearchResult SearchMessages(DMessageSearchDefinition searchDefinition);
        /// <summary>
        /// skipObjectRelated defaults to true, as in the async form. Optional defaults are fixed at
        /// the call site from the interface the caller holds, so both interfaces must keep the same
        /// default to behave alike.
        /// </summary>
        List<NotifiableDChatInfo> GetNotifiableChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true);
        List<DChatInfo> GetChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true);
        NotifiableDChatInfo GetNotifiableChat(Guid chatId);
        DChatInfo GetChat(Guid chatId);
        DChatInfo GetPersonalChat(int personId);
        NotifiableDChatInfo GetNotifiablePersonalChat(int personId);
        DMessage GetChatCreationMessage(Guid chatId);
        List<DChatMember> GetChatMembers(Guid chatId, DateTime fromDateUtc);
        /// <summary>
        /// The shorter overload leaves out the order argument and the longer one adds
        /// descendingOrder; both return the message list paired with an int.
        /// </summary>
        Tuple<List<DMessage>, int> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber);
        Tuple<List<DMessage>, int> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder);
        DMessage GetLastUnreadMessage(Guid chatId);
        void TypingMessage(Guid chatId);
        List<DMessage> GetMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize);
        List<NotifiableDChatInfo> GetRelatedChats(int personId, Guid objectId, ChatRelationType type);
        bool CheckIsOnline(int personId);
        DMessage GetThirdPartyMessage(string thirdPartyInfo);
        DMessage GetMessage(Guid messageId);
    }
}
