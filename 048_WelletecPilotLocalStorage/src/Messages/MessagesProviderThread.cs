/*
 * Moves every IMessagesProvider and IRemoteMessagesListener call off the calling thread by
 * wrapping it in a closure and handing it to the base ThreadQueue. Each method returns as soon as
 * the closure is enqueued, so nothing has run yet when it returns. Results reach callers only
 * through the listener arguments. Exceptions thrown by the wrapped objects come out on the queue
 * side, and the exception listener is given to the base class for that. Provider-side calls go to
 * _provider and server-side pushes go to _remoteMessagesListener; in the builder both are the same
 * transaction wrapper.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Implements both interfaces so one instance can be handed out as the provider and as the
    /// remote listener; no method here does the work itself.
    /// </summary>
    internal class MessagesProviderThread : ThreadQueue, IMessagesProvider, IRemoteMessagesListener
    {
        private readonly IMessagesProvider _provider;
        private readonly IRemoteMessagesListener _remoteMessagesListener;

        public MessagesProviderThread(IMessagesProvider provider, IRemoteMessagesListener remoteMessagesListener, IExceptionListener exceptionListener) 
            : base(exceptionListener)
        {
            // Both targets are checked up front, so a closure that runs later cannot fail on a
            // missing target.
            if (provider == null) throw new ArgumentNullException("provider");
            if (remoteMessagesListener == null) throw new ArgumentNullException("remoteMessagesListener");
            _provider = provider;
            _remoteMessagesListener = remoteMessagesListener;
        }

        public void AddMessage(INMessage message)
        {
            // The closure captures the message reference, not a copy, so changes made to the
            // object before the queue runs it are what the provider sees.
            Enqueue(() => _provider.AddMessage(message));
        }

        public void LoadMessages(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcOnLocal, DateTime toServerDateUtcOnServer, int pageSize,
            IResultListener<INMessage> requestingListener)
        {
            // Both upper bounds, local and server, are passed through untouched; the provider
            // decides how to use them when the closure runs.
            Enqueue(() => _provider.LoadMessages(chatId, fromServerDateUtc, toServerDateUtcOnLocal, toServerDateUtcOnServer, pageSize, requestingListener));
        }

        public void LoadMessagesFromServer(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcOnServer, int pageSize, IResultListener<INMessage> requestingListener)
        {
            Enqueue(() => _provider.LoadMessagesFromServer(chatId, fromServerDateUtc, toServerDateUtcOnServer, pageSize, requestingListener));
        }

        public void LoadChatMembersFromServer(Guid chatId, DateTime fromServerDateUtc, IResultListener<INChatMember> requestingListener)
        {
            Enqueue(() => _provider.LoadChatMembersFromServer(chatId, fromServerDateUtc, requestingListener));
        }

        public void LoadUnsentMessages(Guid chatId, DateTime fromLocalDateUtc, DateTime toLocalDateUtc, int pageSize, IResultListener<INMessage> requestingListener)
        {
            Enqueue(() => _provider.LoadUnsentMessages(chatId, fromLocalDateUtc, toLocalDateUtc, pageSize, requestingListener));
        }

        public void LoadChats(int personId, DateTime next, int count, IResultListener<INChatInfo> requestingListener, bool skipObjectRelated)
        {
            Enqueue(() => _provider.LoadChats(personId, next, count, requestingListener, skipObjectRelated));
        }

        public void LoadChat(Guid chatId, int personId, IResultListener<INChatInfo> requestingListener)
        {
            Enqueue(() => _provider.LoadChat(chatId, personId, requestingListener));
        }

        public void LoadChatFromServer(Guid id, IResultListener<INChatInfo> chatListener)
        {
            Enqueue(() => _provider.LoadChatFromServer(id, chatListener));
        }

        public void LoadPersonalChat(int personId, int currentPersonId, IResultListener<INChatInfo> requestingListener)
        {
            Enqueue(() => _provider.LoadPersonalChat(personId, currentPersonId, requestingListener));
        }

        public void SearchCachedChats(int personId, IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> requestingListener)
        {
            Enqueue(() => _provider.SearchCachedChats(personId, titleWords, personIds, skipObjectRelated, requestingListener));
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> requestingListener)
        {
            Enqueue(() => _provider.LoadRelatedChats(objectId, type, requestingListener));
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            Enqueue(() => _provider.LoadFirstUnreadMessage(chatId, personId, requestingListener));
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> requestingListener)
        {
            Enqueue(() => _provider.LoadChatMembers(chatId, requestingListener));
        }

        public void LoadAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, IListener<INChatRelation> requestingListener)
        {
            Enqueue(() => _provider.LoadAttachments(chatId, fromServerDateUtc, toServerDateUtc, pageSize, requestingListener));
        }

        public void MarkAsRejected(DMessage message)
        {
            // The status change is only scheduled; the message still has its old state until the
            // queued call runs.
            Enqueue(() => _provider.MarkAsRejected(message));
        }

        public void MarkAsSent(DMessage message)
        {
            Enqueue(() => _provider.MarkAsSent(message));
        }

        public void NotifyPersonOnline(int personId)
        {
            // Presence notifications go through the same queue as provider calls rather than
            // running on the thread that reported them.
            Enqueue(() => _remoteMessagesListener.NotifyPersonOnline(personId));
        }

        public void NotifyPersonOffline(int personId)
        {
            Enqueue(() => _remoteMessagesListener.NotifyPersonOffline(personId));
        }

        /// <summary>
        /// Explicit interface implementation: it can only be reached through an
        /// IRemoteMessagesListener reference, such as the builder's Listener property, not on the
        /// class itself.
        /// </summary>
        void IRemoteMessagesListener.UpdateLastMessageDate(DateTime maxDate)
        {
            Enqueue(() => _remoteMessagesListener.UpdateLastMessageDate(maxDate));
        }

        public void CheckIsOnline(int personId)
        {
            Enqueue(() => _provider.CheckIsOnline(personId));
        }

        public void SendAllUnsentMessages()
        {
            // Only schedules the resend; nothing has been sent when this returns.
            Enqueue(() => _provider.SendAllUnsentMessages());
        }
        
        public void TypingMessage(Guid chatId)
        {
            Enqueue(() => _provider.TypingMessage(chatId));
        }

        public void NotifyMessageCreated(NotifiableDMessage message)
        {
            Enqueue(() => _remoteMessagesListener.NotifyMessageCreated(message));
        }

        public void NotifyMessagesLoaded(IEnumerable<DataClasses.DMessage> messages, IResultListener<INMessage> requestingListener = null)
        {
            // A null requestingListener, the default, is forwarded as is, for pushes that no
            // request is waiting on.
            Enqueue(() => _remoteMessagesListener.NotifyMessagesLoaded(messages, requestingListener));
        }

        public void NotifyChatsLoaded(IEnumerable<NotifiableDChatInfo> chats, IResultListener<INChatInfo> requestingListener = null)
        {
            Enqueue(() => _remoteMessagesListener.NotifyChatsLoaded(chats, requestingListener));
        }

        public void NotifyChatMembersLoaded(IEnumerable<DChatMember> members, IResultListener<INChatMember> requestingListener)
        {
            Enqueue(() => _remoteMessagesListener.NotifyChatMembersLoaded(members, requestingListener));
        }
        
        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            Enqueue(() => _remoteMessagesListener.NotifyTypingMessage(chatId, personId));
        }

        public void CreateNotification(DNotification notification)
        {
            Enqueue(() => _remoteMessagesListener.CreateNotification(notification));
        }

        public void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener, MessageSearchKind searchKind)
        {
            // Matches come back only through listener, which the closure passes on unchanged
            // together with searchKind.
            Enqueue(() => _provider.SearchMessages(searchDefinition, listener, searchKind));
        }

        public void NotifyLoadMessage(MessageSearchResult message, IResultListenerNonCollection<MessageSearchResult> requestingListener)
        {
            Enqueue(() => _remoteMessagesListener.NotifyLoadMessage(message, requestingListener));
        }

        public void ProcessRemoteSearchResult(Guid searchId, DMessageSearchResult searchResult, IResultListenerNonCollection<MessageSearchResult> listener)
        {
            // Search results from the server are routed back through the queue before they reach
            // the wrapped listener.
            Enqueue(() => _remoteMessagesListener.ProcessRemoteSearchResult(searchId, searchResult, listener));
        }
        
        public void Open()
        {
            // Opening is deferred to the queue as well, so the caller does not block on it.
            Enqueue(() => _provider.Open());
        }
    }
}
