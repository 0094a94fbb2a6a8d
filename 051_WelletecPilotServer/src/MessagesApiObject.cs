/*
 * Serves one authenticated person's messaging requests against that person's database. Each
 * synchronous interface method only throws, and the async counterparts do the work. The
 * constructor resolves a message database, an object database and a wrapped client callback from
 * the authentication object, then passes them to a logic object. That logic object handles
 * sending, missed-message lookup, typing notices, search and chat lookups, while the remaining
 * calls go straight to the message database with the caller's person id. OpenAsync pushes missed
 * messages through the callback, and DisposeAsync releases the logic object and clears the
 * person's stored search results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Messages;
using Welletec.Pilot.Server.Notifications;

namespace Welletec.Pilot.Server
{
    class MessagesApiObject : IMessagesAsyncApi, IAsyncDisposable
    {
        /// <summary>
        /// Shared across connections; used here for online checks and handed to the logic object
        /// for delivering to other clients.
        /// </summary>
        private readonly IMessageCallbackPool _messageCallbackPool;
        /// <summary>
        /// Client notifications from this object go through this wrapper rather than the raw
        /// serverCallback given to the constructor.
        /// </summary>
        private readonly IMessageCallback _callback;
        private readonly string _databaseName;
        /// <summary>
        /// The authenticated person; its Id scopes most database queries below, so callers cannot
        /// read another person's messages by passing ids.
        /// </summary>
        private readonly DPerson _person;
        private readonly IDatabase _objDatabase;
        private readonly MessagesDatabaseLogicCallback _logic;
        private readonly IMessageDatabase _database;

        public MessagesApiObject(IDatabaseManager databaseManager, IMessageCallback serverCallback, IMessageCallbackPool messageCallbackPool, IAuthenticationObject auth, log4net.ILog log)
        {
            // Only auth is checked because its properties are read first; the other arguments are
            // used as given.
            if (auth == null)
                throw new ArgumentNullException(nameof(auth));

            _messageCallbackPool = messageCallbackPool;
            _databaseName = auth.DatabaseName;
            // The same database name yields two handles: the message store here and, below, the
            // object database, which supplies the extension manager and is passed to several logic
            // calls.
            _database = databaseManager.GetMessageDatabase(auth.DatabaseName);
            _person = auth.Person;
            _objDatabase = databaseManager.GetDatabase(auth.DatabaseName);
            _callback = new MessageCallbackWrapper(serverCallback);

            // Built last because it needs the database, person, name, object database and wrapped
            // callback already set above.
            _logic = new MessagesDatabaseLogicCallback(_database, _person, _databaseName, _objDatabase.ServerExtensionManager, _callback, messageCallbackPool);
        }

        public void Open(int maxNotificationCount, DateTime selectFromDate)
        {
            // Sync members exist only to satisfy the interface; callers must use the matching
            // Async method.
            throw new InvalidOperationException("async is used instead");
        }

        public async Task OpenAsync(int maxNotificationCount, DateTime selectFromDate)
        {
            // maxServerDate is only read when the backlog exceeds maxNotificationCount, so the
            // logic object is relied on to supply it in that case; .Value throws if it is null
            // there.
            var (tooManyMissedMessages, missedMessages, maxServerDate) = await _logic.GetMissedMessagesAsync(maxNotificationCount, selectFromDate, _objDatabase);

            // When too many messages were missed, the client gets a LimitsReached notification and
            // its last message date is moved to maxServerDate, so it can resume from that point
            // rather than replay the whole backlog.
            if (tooManyMissedMessages)
            {
                _callback.CreateNotification(new DNotification { ChangeKind = NotificationChangeKind.LimitsReached, SourceKind = NotificationSourceKind.Message });
                _callback.UpdateLastMessageDate(maxServerDate.Value);
            }

            // An empty list sends nothing; both branches may fire, limit notice first.
            if (missedMessages.Count > 0)
                _callback.NotifyMessagesCreated(missedMessages);

            // Runs in every case, including when the limit was reached. It queues the marking of
            // the person's messages from selectFromDate as sent instead of awaiting it, so
            // OpenAsync can return before that update is done.
            _database.EnqueueSetAllIsSent(_person.Id, selectFromDate);
        }

        public DateTime SendMessage(DMessage message)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DateTime> SendMessageAsync(DMessage message)
        {
            // Stamped before the logic call so the stored message and the returned value carry the
            // same UTC time; a caller's own ServerDate is overwritten.
            message.ServerDate = DateTime.UtcNow;
            await _logic.SendMessageAsync(message);
            return message.ServerDate.Value;
        }

        public async Task<DMessageSearchResult> SearchMessagesAsync(DMessageSearchDefinition searchDefinition)
        {
            // Rejects a bad definition with PilotServerException before any search work starts.
            ValidateSearchDefinition(searchDefinition);

            return await _logic.SearchMessagesAsync(searchDefinition.Id, searchDefinition.Request);
        }

        public async Task<List<NotifiableDChatInfo>> GetNotifiableChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            // A person may only list their own chats; any other personId throws
            // AuthenticationException.
            if (_person.Id != personId)
                throw new AuthenticationException();

            return await _database.GetChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
        }


        public List<DChatInfo> GetChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<List<DChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            // Reuses the notifiable query, so it inherits the person check, and strips each result
            // down to its DChatInfo.
            var notifiableChats = await GetNotifiableChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
            return notifiableChats.Select(x => x.DChatInfo).ToList();
        }

        public NotifiableDChatInfo GetNotifiableChat(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId)
        {
            var chat = await _logic.GetNotifiableChatAsync(chatId, _objDatabase);
            // An unknown chat yields an empty DChatInfo rather than null, so GetChatAsync can read
            // DChatInfo without a null check.
            return chat ?? new NotifiableDChatInfo { DChatInfo = new DChatInfo() };
        }

        public DChatInfo GetChat(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DChatInfo> GetChatAsync(Guid chatId)
        {
            var chat = await GetNotifiableChatAsync(chatId);
            return chat.DChatInfo;
        }

        public DChatInfo GetPersonalChat(int personId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DChatInfo> GetPersonalChatAsync(int personId)
        {
            var chat = await GetNotifiablePersonalChatAsync(personId);
            return chat.DChatInfo;
        }

        public NotifiableDChatInfo GetNotifiablePersonalChat(int personId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            var chat = await _logic.GetNotifiablePersonalChatAsync(personId);
            // Unlike GetNotifiableChatAsync, the fallback here marks the caller as a member of the
            // empty personal chat.
            return chat ?? new NotifiableDChatInfo { DChatInfo = new DChatInfo(), IsMember = true };
        }

        public DMessage GetChatCreationMessage(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetChatCreationMessageAsync(Guid chatId)
        {
            return await _database.GetChatCreationMessageAsync(chatId, _person.Id);
        }

        public List<DChatMember> GetChatMembers(Guid chatId, DateTime fromDateUtc)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc)
        {
            return await _database.GetChatMembersAsync(_person.Id, chatId, fromDateUtc);
        }

        public Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            // The four-argument overload always asks for descending order.
            return GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber, true);
        }

        public Tuple<List<DMessage>, int> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder)
        {
            var messages = await _database.GetMessagesAsync(_person.Id, chatId, dateFromUtc, dateToUtc, maxNumber, descendingOrder);
            // The second tuple item is always 0 here, whatever the database returned.
            return new Tuple<List<DMessage>, int>(messages, 0);
        }

        public DMessage GetLastUnreadMessage(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetLastUnreadMessageAsync(Guid chatId)
        {
            return await _database.GetLastUnreadMessageAsync(chatId, _person.Id);
        }

        public void TypingMessage(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task TypingMessageAsync(Guid chatId)
        {
            await _logic.TypingMessageAsync(chatId);
        }

        public List<DMessage> GetMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize)
        {
            return await _database.GetMessagesWithAttachmentsAsync(_person.Id, chatId, fromServerDateUtc, toServerDateUtc, pageSize, true);
        }

        public List<NotifiableDChatInfo> GetRelatedChats(int personId, Guid objectId, ChatRelationType type)
        {
            throw new InvalidOperationException("async is used instead");
        }

        /// <summary>
        /// personId is not passed on; the logic object answers for its own person.
        /// </summary>
        public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            return _logic.GetRelatedChatsAsync(objectId, type, _objDatabase);
        }

        public bool CheckIsOnline(int personId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public Task<bool> CheckIsOnlineAsync(int personId)
        {
            // Answered synchronously from the pool and wrapped in a completed task. The lookup is
            // scoped by this database name, so the same person id in another database does not
            // count.
            return Task.FromResult(_messageCallbackPool.CheckIsOnline(_databaseName, personId));
        }

        public DMessage GetThirdPartyMessage(string thirdPartyInfo)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetThirdPartyMessageAsync(string thirdPartyInfo)
        {
            return await _database.SelectThirdPartyMessageAsync(thirdPartyInfo, _person.Id);
        }

        public DMessage GetMessage(Guid messageId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetMessageAsync(Guid messageId)
        {
            return await _database.GetMessageAsync(messageId, _person.Id);
        }

        /// <summary>
        /// Does its work synchronously and returns an already-completed ValueTask. It disposes the
        /// logic object first, then clears this person's stored search documents.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            _logic.Dispose();
            _database.MessageSearch.ClearLastSearchedDocumets(_person.Id);
            return default;
        }

        private static void ValidateSearchDefinition(DMessageSearchDefinition searchDefinition)
        {
            // Checks run in order and the first failure throws: missing Id, then missing Request,
            // then an empty ChatIds list. For example, a definition with an Id and a Request but
            // no chat ids fails the third check.
            if (searchDefinition.Id == Guid.Empty)
                throw new PilotServerException("DMessageSearchDefinition.Id is not defined");

            if (searchDefinition.Request == null)
                throw new PilotServerException("DMessageSearchDefinition.Request is not defined");

            if (!searchDefinition.Request.ChatIds.Any())
                throw new PilotServerException("Message search exception: ChatIds field should not be empty");
        }
    }
}
