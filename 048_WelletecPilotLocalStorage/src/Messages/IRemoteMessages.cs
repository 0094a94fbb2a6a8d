/*
 * Declares the requests sent to the remote messaging side: opening from a last-message time,
 * sending and typing, online checks, and loading or searching messages, chats and members. Every
 * method returns void, so results come back through listener arguments. Those argument types match
 * the requestingListener parameters of IRemoteMessagesListener.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.Messages
{
    interface IRemoteMessages
    {
        void Open(DateTime lastMessageDateTime);
        void SendMessage(INMessage message);
        /// <summary>
        /// The listener defaults to null, and the result is bounded by the UTC date range and
        /// maxNumber.
        /// </summary>
        void LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, IResultListener<INMessage> listener = null);
        /// <summary>
        /// When skipObjectRelated is omitted it is true.
        /// </summary>
        void LoadChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, IResultListener<INChatInfo> listener = null, bool skipObjectRelated = true);
        void LoadChat(Guid chatId, IResultListener<INChatInfo> listener = null);
        void LoadPersonalChat(int personId, IResultListener<INChatInfo> requestingListener);
        void LoadChatCreationMessage(Guid chatId);
        void LoadChatMembers(Guid chatId, DateTime fromDateUtc, IResultListener<INChatMember> listener);
        void TypingMessage(Guid chatId);
        void LoadMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, IListener<INChatRelation> requestingListener);
        void LoadRelatedChats(int personId, Guid objectId, ChatRelationType relationType, IResultListener<INChatInfo> requestingListener);
        void CheckIsOnline(int personId);
        void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener);
        void LoadMessage(Guid messageId, SearchInfo searchInfo, IResultListenerNonCollection<MessageSearchResult> listener);
    }
}
