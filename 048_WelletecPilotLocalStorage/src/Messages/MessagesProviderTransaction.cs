/*
 * Decides which provider and listener calls run inside a database transaction. Reads, searches,
 * presence, typing and resend calls pass straight through. Calls that store data open a
 * transaction from IDatabaseTransaction, run the wrapped call and then commit. These include
 * adding a message, applying loaded messages, chats, members and notifications, marking a message
 * sent or rejected, updating the last message date and loading a search hit. If the wrapped call
 * throws, Commit is skipped and the using block disposes the transaction uncommitted. In the
 * builder this object sits between the queue thread and MessagesProvider, so each queued write
 * gets its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class MessagesProviderTransaction : IMessagesProvider, IRemoteMessagesListener
    {
        /// <summary>
        /// Source of transactions: each writing method begins a new one and disposes it before
        /// returning.
        /// </summary>
        private readonly IDatabaseTransaction _transaction;
        private readonly IMessagesProvider _provider;
        private readonly IRemoteMessagesListener _listener;

        public MessagesProviderTransaction(
            IDatabaseTransaction transaction,
            IMessagesProvider provider,
            IRemoteMessagesListener listener)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");
            if (provider == null) throw new ArgumentNullException("provider");
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            _transaction = transaction;
            _provider = provider;
            _listener = listener;
        }

        public void LoadMessages(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcLocal, DateTime toServerDateUtcServer ,int pageSize,
            IResultListener<INMessage> requestingListener)
        {
            // Read requests, like the other Load and Search methods below, are forwarded without a
            // transaction.
            _provider.LoadMessages(chatId, fromServerDateUtc, toServerDateUtcLocal, toServerDateUtcServer, pageSize, requestingListener);
        }

        public void LoadMessagesFromServer(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcOnServer, int pageSize, IResultListener<INMessage> requestingListener)
        {
            _provider.LoadMessagesFromServer(chatId, fromServerDateUtc, toServerDateUtcOnServer, pageSize, requestingListener);
        }

        public void LoadChatMembersFromServer(Guid chatId, DateTime fromServerDateUtc, IResultListener<INChatMember> requestingListener)
        {
            _provider.LoadChatMembersFromServer(chatId, fromServerDateUtc, requestingListener);
        }

        public void Open()
        {
            // Opening is not wrapped; it runs outside any transaction opened here.
            _provider.Open();
        }

        public void LoadUnsentMessages(Guid chatId, DateTime fromLocalDateUtc, DateTime toLocalDateUtc, int pageSize, IResultListener<INMessage> requestingListener)
        {
            _provider.LoadUnsentMessages(chatId, fromLocalDateUtc, toLocalDateUtc, pageSize, requestingListener);
        }

        public void LoadChats(int personId, DateTime next, int count, IResultListener<INChatInfo> requestingListener,
            bool skipObjectRelated)
        {
            _provider.LoadChats(personId, next, count, requestingListener, skipObjectRelated);
        }

        public void LoadChat(Guid chatId, int personId, IResultListener<INChatInfo> requestingListener)
        {
            _provider.LoadChat(chatId, personId, requestingListener);
        }

        public void LoadChatFromServer(Guid id, IResultListener<INChatInfo> chatListener)
        {
            _provider.LoadChatFromServer(id, chatListener);
        }

        public void LoadPersonalChat(int personId, int currentPersonId, IResultListener<INChatInfo> requestingListener)
        {
            _provider.LoadPersonalChat(personId, currentPersonId, requestingListener);
        }

        public void SearchCachedChats(int personId, IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> requestingListener)
        {
            _provider.SearchCachedChats(personId, titleWords, personIds, skipObjectRelated, requestingListener);
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> requestingListener)
        {
            _provider.LoadRelatedChats(objectId, type, requestingListener);
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            _provider.LoadFirstUnreadMessage(chatId, personId, requestingListener);
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> requestingListener)
        {
            _provider.LoadChatMembers(chatId, requestingListener);
        }

        public void LoadAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, IListener<INChatRelation> requestingListener)
        {
            _provider.LoadAttachments(chatId, fromServerDateUtc, toServerDateUtc, pageSize, requestingListener);
        }

        public void AddMessage(INMessage message)
        {
            // Commit comes after the provider call, so a throwing add skips the commit and the
            // using block disposes the transaction uncommitted.
            using (var transaction = _transaction.BeginTransaction())
            {
                _provider.AddMessage(message);
                transaction.Commit();
            }
        }

        public void NotifyMessageCreated(NotifiableDMessage message)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                _listener.NotifyMessageCreated(message);
                transaction.Commit();
            }
        }

        public void NotifyMessagesLoaded(IEnumerable<DMessage> messages, IResultListener<INMessage> requestingListener = null)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                // A whole batch of loaded messages is applied inside one transaction and committed
                // together.
                _listener.NotifyMessagesLoaded(messages, requestingListener);
                transaction.Commit();
            }
        }

        public void NotifyChatsLoaded(IEnumerable<NotifiableDChatInfo> chats, IResultListener<INChatInfo> requestingListener = null)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                // As with messages, all chats in one call share a single transaction.
                _listener.NotifyChatsLoaded(chats, requestingListener);
                transaction.Commit();
            }
        }

        public void NotifyChatMembersLoaded(IEnumerable<DChatMember> members, IResultListener<INChatMember> requestingListener)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                _listener.NotifyChatMembersLoaded(members, requestingListener);
                transaction.Commit();
            }
        }
        
        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            // Typing notices are not wrapped, unlike the other listener calls here that store
            // data.
            _listener.NotifyTypingMessage(chatId, personId);
        }

        public void CreateNotification(DNotification notification)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                _listener.CreateNotification(notification);
                transaction.Commit();
            }
        }

        public void MarkAsRejected(DMessage message)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                // Each sent or rejected status change commits on its own, one transaction per
                // message.
                _provider.MarkAsRejected(message);
                transaction.Commit();
            }
        }

        public void MarkAsSent(DMessage message)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                _provider.MarkAsSent(message);
                transaction.Commit();
            }
        }

        public void NotifyPersonOnline(int personId)
        {
            // Presence updates are forwarded through the provider interface, not _listener, and
            // run without a transaction.
            _provider.NotifyPersonOnline(personId);
        }

        public void NotifyPersonOffline(int personId)
        {
            _provider.NotifyPersonOffline(personId);
        }

        public void UpdateLastMessageDate(DateTime maxDate)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                // The new last message date is stored inside its own transaction.
                _listener.UpdateLastMessageDate(maxDate);
                transaction.Commit();
            }
        }

        public void CheckIsOnline(int personId)
        {
            _provider.CheckIsOnline(personId);
        }

        public void SendAllUnsentMessages()
        {
            _provider.SendAllUnsentMessages();
        }

        public void TypingMessage(Guid chatId)
        {
            _provider.TypingMessage(chatId);
        }

        public void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener, MessageSearchKind searchKind)
        {
            _provider.SearchMessages(searchDefinition, listener, searchKind);
        }

        public void NotifyLoadMessage(MessageSearchResult message, IResultListenerNonCollection<MessageSearchResult> requestingListener)
        {
            using (var transaction = _transaction.BeginTransaction())
            {
                // Even a single fetched search hit is applied inside a transaction.
                _listener.NotifyLoadMessage(message, requestingListener);
                transaction.Commit();
            }
        }

        public void ProcessRemoteSearchResult(Guid searchId, DMessageSearchResult searchResult, IResultListenerNonCollection<MessageSearchResult> listener)
        {
            // Remote search results pass through unwrapped, so whatever the listener does with
            // them runs without a transaction opened here.
            _listener.ProcessRemoteSearchResult(searchId, searchResult, listener);
        }
    }
    
}
