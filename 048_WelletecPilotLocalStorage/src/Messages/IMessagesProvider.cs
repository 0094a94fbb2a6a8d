/*
 * Public entry for chat features: opening the provider, adding messages, loading messages, chats,
 * members, attachments and first unread markers, search, typing and presence signals, and sending
 * queued unsent messages. Load methods return void and pass their results to an IResultListener or
 * IListener supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    public interface IMessagesProvider
    {
        void Open();
        void AddMessage(INMessage message);
        /// <summary>
        /// Takes two upper bounds, one for local data and one for the server, while
        /// LoadMessagesFromServer takes only the server bound.
        /// </summary>
        void LoadMessages(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcInLocal, DateTime toServerDateUtcOnServer, int pageSize, IResultListener<INMessage> requestingListener);
        void LoadMessagesFromServer(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcOnServer, int pageSize, IResultListener<INMessage> requestingListener);
        void LoadChatMembersFromServer(Guid chatId, DateTime fromServerDateUtc, IResultListener<INChatMember> requestingListener);
        /// <summary>
        /// Unsent messages are windowed by local UTC dates rather than server dates.
        /// </summary>
        void LoadUnsentMessages(Guid chatId, DateTime fromLocalDateUtc, DateTime toLocalDateUtc, int pageSize, IResultListener<INMessage> requestingListener);
        void LoadChats(int personId, DateTime next, int count, IResultListener<INChatInfo> requestingListener, bool skipObjectRelated);
        void LoadChat(Guid chatId, int personId, IResultListener<INChatInfo> requestingListener);
        void LoadChatFromServer(Guid id, IResultListener<INChatInfo> chatListener);
        void LoadPersonalChat(int personId, int currentPersonId, IResultListener<INChatInfo> requestingListener);
        void SearchCachedChats(int personId, IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> requestingListener);
        void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> requestingListener);
        void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener);
        void LoadChatMembers(Guid chatId, IResultListener<INChatMember> requestingListener);
        /// <summary>
        /// Attachments come back as INChatRelation through a plain IListener, not an
        /// IResultListener.
        /// </summary>
        void LoadAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, IListener<INChatRelation> requestingListener);
        /// <summary>
        /// Rejected and sent marks both take the concrete DMessage.
        /// </summary>
        void MarkAsRejected(DMessage message);
        void MarkAsSent(DMessage message);
        void TypingMessage(Guid chatId);
        void NotifyPersonOnline(int personId);
        void NotifyPersonOffline(int personId);
        void CheckIsOnline(int personId);
        void SendAllUnsentMessages();
        /// <summary>
        /// Search results come through a non-collection listener, and searchKind selects the kind
        /// of search.
        /// </summary>
        void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener, MessageSearchKind searchKind);
    }
}
