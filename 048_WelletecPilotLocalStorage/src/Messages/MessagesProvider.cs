using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// Page of messages found by a search, together with its counters.
    /// </summary>
    public class MessageSearchResult
    {
        public MessageSearchResult(IList<DMessage> messages, SearchInfo searchInfo)
        {
            Messages = messages;
            SearchInfo = searchInfo;
        }

        public IList<DMessage> Messages { get; }

        public SearchInfo SearchInfo { get; }
    }

    /// <summary>
    /// Found is the number of ids in this result; TotalHits is the total reported by the search,
    /// which can be larger.
    /// </summary>
    public class SearchInfo
    {
        public Guid SearchId { get; set; }
        public long Found { get; set; }
        public long TotalHits { get; set; }
    }

    /// <summary>
    /// Front end for chat data: answers from the local cache first, then asks the server, and
    /// merges server pushes back into the cache before notifying the listener.
    /// </summary>
    internal class MessagesProvider : IMessagesProvider, IRemoteMessagesListener
    {
        private readonly IMessageStorage _storage;
        private readonly IRemoteMessages _remote;
        private readonly IMessagesProviderListener _listener;
        private readonly IMessageSearch _messageSearch;
        private readonly IRemoteNotificationListener _notificationListener;
        private readonly IMessageValidator _validator;
        private readonly INPerson _currentPerson;
        private readonly ILocalSearchIndexUpdater _searchUpdater;
        private readonly DatabaseMessagesUpdater _databaseMessagesUpdater;

        public MessagesProvider(
            INPerson currentPerson,
            IMessageStorage storage,
            IRemoteMessages remote,
            IMessagesProviderListener listener,
            IRemoteNotificationListener notificationListener,
            IMessageValidator validator,
            IMessageSearch messageSearch,
            ILocalSearchIndexUpdater searchUpdater)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            if (remote == null) throw new ArgumentNullException("remote");
            if (listener == null) throw new ArgumentNullException("listener");
            if (notificationListener == null) throw new ArgumentNullException("notificationListener");
            if (validator == null) throw new ArgumentNullException("validator");
            if (messageSearch == null) throw new ArgumentNullException("messageSearch");

            _storage = storage;
            _remote = remote;
            _listener = listener;
            _messageSearch = messageSearch;
            _notificationListener = notificationListener;
            _validator = validator;
            _currentPerson = currentPerson;
            _searchUpdater = searchUpdater;
            // Every message added locally or received from the server passes through these
            // processors.
            _databaseMessagesUpdater = new DatabaseMessagesUpdater(GetProcessors());


            // Resends whatever stayed queued from an earlier session as soon as the provider is
            // built.
            SendAllUnsentMessages();
        }

        public void Open()
        {
            // The server is opened from the last stored message date so that only newer messages
            // are pushed.
            var lastMessageDate = GetLastMessageDate();
            _remote.Open(lastMessageDate);
        }

        private DateTime GetLastMessageDate()
        {
            return _storage.GetLastMessageDate();
        }

        private IEnumerable<IMessageProcessor> GetProcessors()
        {
            // Processors are yielded in this order; the updater receives them in this sequence.
            yield return new ChatCreationLocalProcessor(_storage, _currentPerson.Id, _notificationListener);
            yield return new NewMessageLocalProcessor(_storage, _currentPerson.Id, _searchUpdater);
            yield return new ChatChangedLocalProcessor(_storage, _currentPerson.Id);
            yield return new ChatMembersLocalProcessor(_storage, _currentPerson.Id, _notificationListener);
            yield return new TextMessageLocalProcessor(_storage, _currentPerson.Id, _currentPerson.Login, _notificationListener);
            yield return new EditMessageLocalProcessor(_storage, _currentPerson.Id, _notificationListener);
            yield return new ChatRelationLocalProcessor(_storage, _currentPerson.Id);
            yield return new MessageReadLocalProcessor(_storage, _currentPerson.Id, _currentPerson.Login, _notificationListener);
        }

        public void AddMessage(INMessage message)
        {
            // Validation runs first, so an invalid message is neither stored nor sent.
            _validator.Validate(message);

            // A repeated read receipt from the same creator for the same message is dropped, so
            // unread counters are not lowered twice and no duplicate is sent.
            if (message.Type == MessageType.MessageRead && message.RelatedMessageId != null)
            {
                var relatedMessages = _storage.LoadRelatedMessages(message.RelatedMessageId.Value, null);
                var readMessages = relatedMessages.Where(m => m.Type == MessageType.MessageRead).ToList();
                if (readMessages.Exists(x => x.CreatorId == message.CreatorId))
                    return;
            }

            var notifiableMessage = new NotifiableDMessage { Message = message.Dto };
            // The local processors run synchronously before sending, so the cache and counters
            // already reflect the message when the interface is notified.
            _databaseMessagesUpdater.AddMessageAsync(notifiableMessage, _storage.LoadChat(message.ChatId)).GetAwaiter().GetResult();


            // The message is queued as unsent before sending; it leaves the queue only in
            // MarkAsSent, and a message that fails stays for SendAllUnsentMessages.
            _storage.AddUnsentMessage(message);
            _remote.SendMessage(message);
            _listener.UpdateMessages(new[] { message }, LoadResultKind.Added, null);

            // These kinds change the chat's last message or its unread count, so the chat row is
            // reloaded and sent to the listener.
            if (message.ShouldGoToChatLastMessage() || message.Type == MessageType.MessageRead || message.Type == MessageType.EditTextMessage)
            {
                var chatInfo = _storage.LoadChat(message.ChatId);
                _listener.UpdateChats(new[] { chatInfo }, LoadResultKind.Loaded, null);
            }
        }

        public void LoadMessagesFromServer(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcOnServer, int pageSize, IResultListener<INMessage> requestingListener)
        {
            _remote.LoadMessages(chatId, fromServerDateUtc, toServerDateUtcOnServer, pageSize, requestingListener);
        }

        public void LoadChatMembersFromServer(Guid chatId, DateTime fromServerDateUtc, IResultListener<INChatMember> requestingListener)
        {
            _remote.LoadChatMembers(chatId, fromServerDateUtc, requestingListener);
        }

        public void LoadUnsentMessages(Guid chatId, DateTime fromLocalDateUtc, DateTime toLocalDateUtc, int pageSize, IResultListener<INMessage> requestingListener)
        {
            var unsentMessages = _storage.LoadUnsentMessages(chatId, fromLocalDateUtc, toLocalDateUtc, pageSize);
            _listener.UpdateMessages(unsentMessages, LoadResultKind.Loaded, requestingListener);
        }

        /// <summary>
        /// Cached messages are shown immediately, then the same range is requested from the server;
        /// the answer arrives later through NotifyMessagesLoaded.
        /// </summary>
        public void LoadMessages(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtcInLocal, DateTime toServerDateUtcOnServer, int pageSize, IResultListener<INMessage> requestingListener)
        {
            var result = _storage.LoadMessages(chatId, fromServerDateUtc, toServerDateUtcInLocal, pageSize, true);

            var messages = result.ToList();
            foreach (var message in messages)
                FillMessage(message);

            _listener.UpdateMessages(messages, LoadResultKind.Loaded, requestingListener);
            _remote.LoadMessages(chatId, fromServerDateUtc, toServerDateUtcOnServer, pageSize, requestingListener);
        }

        public void LoadChats(int personId, DateTime next, int count, IResultListener<INChatInfo> requestingListener, bool skipObjectRelated)
        {
            // Both the cache and the server are queried from DateTime.MinValue up to next.
            var chats = _storage.LoadChats(personId, DateTime.MinValue, next, count, skipObjectRelated).ToList();
            _listener.UpdateChats(chats, LoadResultKind.Loaded, requestingListener);

            _remote.LoadChats(personId, DateTime.MinValue, next, count, requestingListener, skipObjectRelated);
        }

        public void SearchMessages(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener, MessageSearchKind searchKind)
        {
            switch (searchKind)
            {
                case MessageSearchKind.Remote:
                    _remote.SearchMessages(searchDefinition, listener);
                    break;
                case MessageSearchKind.Local:
                    SearchMessagesLocal(searchDefinition, listener);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Ids missing from the cache are skipped, so Messages may hold fewer items than
        /// SearchInfo.Found.
        /// </summary>
        private void SearchMessagesLocal(DMessageSearchDefinition searchDefinition, IResultListenerNonCollection<MessageSearchResult> listener)
        {
            var result = _messageSearch.Search(searchDefinition.Id, _currentPerson.Id, searchDefinition.Request);
            var messages = new List<DMessage>();
            var searchInfo = new SearchInfo { SearchId = searchDefinition.Id, Found = result.Found.Count, TotalHits = result.TotalResults };

            foreach (var id in result.Found)
            {
                var message = (DMessage)_storage.SelectMessage(id);
                if (message == null)
                    continue;
                FillMessage(message);
                messages.Add(message);
            }

            listener.Notify(new MessageSearchResult(messages, searchInfo), LoadResultKind.Loaded);
        }

        public void ProcessRemoteSearchResult(Guid searchId, DMessageSearchResult searchResult, IResultListenerNonCollection<MessageSearchResult> listener)
        {
            // A null Found is treated as an empty result; an empty result is still reported with
            // zero found.
            var resultsIds = searchResult.Found ?? new List<Guid>();
            var messages = new List<DMessage>();

            var searchInfo = new SearchInfo { SearchId = searchId, Found = searchResult.Found?.Count ?? 0, TotalHits = searchResult.TotalResults };
            foreach (var id in resultsIds)
            {
                var message = (DMessage)_storage.SelectMessage(id);
                if (message == null)
                {
                    // Messages not cached are fetched one by one; each arrives later through
                    // NotifyLoadMessage with the same search info.
                    _remote.LoadMessage(id, searchInfo, listener);
                    continue;
                }
                FillMessage(message);
                messages.Add(message);
            }

            // If every hit has to be fetched, nothing is sent now, so the listener is not given an
            // empty page while results are on the way.
            if (messages.Count == 0 && resultsIds.Count != 0)
                return;

            listener.Notify(new MessageSearchResult(messages, searchInfo), LoadResultKind.Updated);
        }

        public void NotifyLoadMessage(MessageSearchResult messages, IResultListenerNonCollection<MessageSearchResult> requestingListener)
        {
            foreach (var message in messages.Messages)
            {
                // Fetched search hits are cached and indexed so that later local searches find
                // them.
                _storage.AddMessage(message);
                _searchUpdater.Update(new List<DMessage> { message });
            }
            requestingListener.Notify(messages, LoadResultKind.Updated);
        }

        public void LoadChat(Guid chatId, int personId, IResultListener<INChatInfo> requestingListener)
        {
            var chat = _storage.LoadChat(chatId);
            _listener.UpdateChats(new[] { chat }, LoadResultKind.Loaded, requestingListener);
            _remote.LoadChat(chatId, requestingListener);
        }

        public void LoadChatFromServer(Guid id, IResultListener<INChatInfo> chatListener)
        {
            _remote.LoadChat(id, chatListener);
        }

        public void LoadPersonalChat(int personId, int currentPersonId, IResultListener<INChatInfo> requestingListener)
        {
            var chat = _storage.LoadPersonalChat(personId, currentPersonId);
            _listener.UpdateChats(new[] { chat }, LoadResultKind.Loaded, requestingListener);
            _remote.LoadPersonalChat(personId, requestingListener);
        }

        public void SearchCachedChats(int personId, IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated, IResultListener<INChatInfo> requestingListener)
        {
            var chats = _storage.SearchChats(personId, titleWords, personIds, skipObjectRelated).ToList();
            _listener.UpdateChats(chats, LoadResultKind.Loaded, requestingListener);
        }

        public void LoadRelatedChats(Guid objectId, ChatRelationType type, IResultListener<INChatInfo> requestingListener)
        {
            var chats = _storage.LoadRelatedChats(objectId, type, _currentPerson.Id);
            _listener.UpdateChats(chats, LoadResultKind.Loaded, requestingListener);
            _remote.LoadRelatedChats(_currentPerson.Id, objectId, type, requestingListener);
        }

        public void LoadFirstUnreadMessage(Guid chatId, int personId, IResultListener<INMessage> requestingListener)
        {
            var message = _storage.LoadFirstUnreadMessage(chatId, personId);
            // The storage result is passed on as a one-item array, even when it is null.
            requestingListener.Notify(new[] { message }, LoadResultKind.Updated);
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> requestingListener)
        {
            var members = _storage.GetChatMembers(chatId, DateTime.MinValue);
            _listener.UpdateChatMembers(members, LoadResultKind.Loaded, requestingListener);
            _remote.LoadChatMembers(chatId, DateTime.MinValue, requestingListener);
        }

        public void LoadAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, IListener<INChatRelation> requestingListener)
        {
            var messages = _storage.LoadMessagesWithAttachments(chatId, fromServerDateUtc, toServerDateUtc, pageSize, true);
            _listener.UpdateAttachments(messages, chatId, requestingListener);
            _remote.LoadMessagesWithAttachments(chatId, fromServerDateUtc, toServerDateUtc, pageSize, requestingListener);
        }

        public void MarkAsRejected(DMessage message)
        {
            _storage.MarkAsRejected(message);
            _listener.UpdateMessages(new[] { message }, LoadResultKind.Loaded, null);
        }

        /// <summary>
        /// The server-assigned fields are stored before the message leaves the unsent queue.
        /// </summary>
        public void MarkAsSent(DMessage message)
        {
            _storage.UpdateMessage(message);
            _storage.DeleteMessageFromUnsent(message.Id);
            _listener.UpdateMessages(new[] { message }, LoadResultKind.Loaded, null);
        }

        public void NotifyPersonOnline(int personId)
        {
            _listener.NotifyPersonOnline(personId);
        }

        public void NotifyPersonOffline(int personId)
        {
            _listener.NotifyPersonOffline(personId);
        }

        public void UpdateLastMessageDate(DateTime maxDate)
        {
            _storage.SetLastMessageDate(maxDate);
        }

        public void CheckIsOnline(int personId)
        {
            _remote.CheckIsOnline(personId);
        }

        public void TypingMessage(Guid chatId)
        {
            _remote.TypingMessage(chatId);
        }

        /// <summary>
        /// A message already in the cache (for example our own, now echoed back) is only updated; a
        /// new one goes through the processors, and their extra messages are reported with it.
        /// </summary>
        public void NotifyMessageCreated(NotifiableDMessage m)
        {
            var storageMessage = _storage.SelectMessage(m.Message.Id);
            if (storageMessage != null)
            {
                _storage.UpdateMessage(m.Message);
                _listener.UpdateMessages(new[] { m.Message }, LoadResultKind.Updated, null);
            }
            else
            {
                var messages = new List<DMessage> { m.Message };
                var updatedMessages = _databaseMessagesUpdater.AddMessageAsync(m, _storage.LoadChat(m.Message.ChatId)).GetAwaiter().GetResult();
                messages.AddRange(updatedMessages);

                _listener.UpdateMessages(messages, LoadResultKind.Added, null);

                var chatInfo = _storage.LoadChat(m.Message.ChatId);
                // A chat unknown locally is requested from the server instead of being shown.
                if (chatInfo.Chat.Dto.IsUnknownChat())
                {
                    _remote.LoadChat(chatInfo.Chat.Id);
                }
                else if (m.Message.Type != MessageType.ChatMembers || !Common.DMessageExtensions.GetChatMemberData(m.Message).Changes.Any(x => x.IsDeleted == true && x.PersonId == _currentPerson.Id))
                {
                    _listener.UpdateChats(new[] { chatInfo }, LoadResultKind.Updated, null);
                }
            }
        }

        public void NotifyMessagesLoaded(IEnumerable<DMessage> messages, IResultListener<INMessage> requestingListener)
        {
            var dMessages = messages?.ToList() ?? new List<DMessage>();

            // The listener is notified before caching; only messages not yet stored are added and
            // indexed.
            _listener.UpdateMessages(dMessages, LoadResultKind.Updated, requestingListener);

            foreach (var m in dMessages.Where(message => message != null))
            {
                var messageFromStorage = _storage.SelectMessage(m.Id);
                if (messageFromStorage == null)
                {
                    _storage.AddMessage(m);
                    _searchUpdater.Update(new List<DMessage> { m });
                }

                foreach (var relatedMessage in m.RelatedMessages)
                {
                    // Text or forwarded messages related to a forward are not cached here;
                    // FillMessage resolves them from storage through RelatedMessageId.
                    if (m.Type == MessageType.ForwardMessage && (relatedMessage.Type == MessageType.TextMessage || relatedMessage.Type == MessageType.ForwardMessage))
                        continue;
                    var relatedMessageFromStorage = _storage.SelectMessage(relatedMessage.Id);
                    if (relatedMessageFromStorage == null)
                    {
                        _storage.AddMessage(relatedMessage);
                        _searchUpdater.Update(new List<DMessage> {relatedMessage});
                    }
                }
            }
        }

        public void NotifyChatsLoaded(IEnumerable<NotifiableDChatInfo> chats, IResultListener<INChatInfo> requestingListener = null)
        {
            var chatList = chats.ToList();
            foreach (var chat in chatList)
            {
                UpdateChat(chat);
            }

            _listener.UpdateChats(chatList.Select(x => x.DChatInfo), LoadResultKind.Updated, requestingListener);
        }

        public void NotifyChatMembersLoaded(IEnumerable<DChatMember> members, IResultListener<INChatMember> requestingListener)
        {
            var chatMembers = members.ToList();
            foreach (var chatMember in chatMembers)
            {
                _storage.UpdateChatMember(chatMember);
            }

            _listener.UpdateChatMembers(chatMembers, LoadResultKind.Updated, requestingListener);

            foreach (var chatMember in chatMembers)
            {
                _remote.CheckIsOnline(chatMember.PersonId);
            }
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            _listener.NotifyTypingMessage(chatId, personId);
        }

        public void CreateNotification(DNotification notification)
        {
            _listener.UpdateNotifications(new[] { notification });
        }

        private void UpdateChat(NotifiableDChatInfo chatInfo)
        {
            // Entries with an empty chat id are skipped entirely.
            if (chatInfo.DChatInfo.Chat.Id == Guid.Empty)
                return;

            var message = _storage.SelectMessage(chatInfo.DChatInfo.LastMessage.Id);
            if (message == null)
            {
                var messages = new List<DMessage> { chatInfo.DChatInfo.LastMessage };
                // Pop-up notification only when the chat allows it and still has unread messages.
                var notifiableChat = new NotifiableDMessage{Message = chatInfo.DChatInfo.LastMessage, IsNotifiable = chatInfo.IsNotifiable && chatInfo.DChatInfo.UnreadMessagesNumber > 0};
                var updatedMessages = _databaseMessagesUpdater.AddMessageAsync(notifiableChat, _storage.LoadChat(chatInfo.DChatInfo.Chat.Id)).GetAwaiter().GetResult();
                messages.AddRange(updatedMessages);

                _listener.UpdateMessages(messages, LoadResultKind.Added, null);
            }

            // The chat info is written after its last message has been processed, so the stored
            // row ends with the server's values.
            _storage.UpdateChatInfo(chatInfo.DChatInfo, withUnreadCount: true);

            foreach (var relation in chatInfo.DChatInfo.Relations)
            {
                _storage.UpdateChatRelation(relation, chatInfo.DChatInfo.Chat.Id);
            }
        }

        /// <summary>
        /// Messages stay queued after sending; calling this again resends every message not yet
        /// confirmed.
        /// </summary>
        public void SendAllUnsentMessages()
        {
            var unsentMessages = _storage.LoadAllUnsentMessages();
            foreach (var message in unsentMessages)
            {
                _remote.SendMessage(message);
            }
        }

        /// <summary>
        /// Adds related messages (edits, reads, and similar) from the cache; for a forward it also
        /// adds the forwarded message with its own related messages.
        /// </summary>
        private void FillMessage(INMessage message)
        {
            message.Dto.RelatedMessages.AddRange(_storage.LoadRelatedMessages(message.Id, null));

            if (message.Type == MessageType.ForwardMessage)
            {
                // A forward is expected to have a RelatedMessageId; Value throws when it is null.
                var relatedMessage = _storage.SelectMessage(message.RelatedMessageId.Value);
                if (relatedMessage != null)
                {
                    relatedMessage.Dto.RelatedMessages.AddRange(_storage.LoadRelatedMessages(relatedMessage.Id, null));
                    message.Dto.RelatedMessages.Add(relatedMessage.Dto);
                }
            }
        }
    }
}
