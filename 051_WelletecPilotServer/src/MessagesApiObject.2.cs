/*
 * Serves the message API for one authenticated person on one database. The constructor takes the
 * database name and person from the authentication object and looks up the message database and
 * the object database by that name. It then builds a MessagesDatabaseLogicCallback that shares the
 * wrapped client callback and the callback pool. Each async method either reads straight from the
 * message database, passing the session person's id, or goes through that logic object. The
 * synchronous interface members all throw InvalidOperationException, so only the async path works.
 * DisposeAsync releases the logic object and clears the person's last searched documents.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Messages;
using Welletec.Pilot.Server.Notifications;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class MessagesApiObject : IMessagesAsyncApi, IAsyncDisposable
    {
        private readonly IMessageCallbackPool _messageCallbackPool;
        /// <summary>
        /// Client callback wrapped in MessageCallbackWrapper. OpenAsync calls it directly, and the
        /// same instance is handed to _logic.
        /// </summary>
        private readonly IMessageCallback _callback;
        private readonly string _databaseName;
        private readonly DPerson _person;
        /// <summary>
        /// Object database with the same name. Its ServerExtensionManager is given to _logic, and
        /// it is passed to the logic calls that also need object data.
        /// </summary>
        private readonly IDatabase _objDatabase;
        private readonly MessagesDatabaseLogicCallback _logic;
        private readonly IMessageDatabase _database;

        public MessagesApiObject(IDatabaseManager databaseManager, IMessageCallback serverCallback, IMessageCallbackPool messageCallbackPool, IAuthenticationObject auth, ILog log)
        {
            // auth is checked first because every field below is derived from it.
            if (auth == null)
                throw new ArgumentNullException(nameof(auth));

            _messageCallbackPool = messageCallbackPool;
            _databaseName = auth.DatabaseName;
            _database = databaseManager.GetMessageDatabase(auth.DatabaseName);
            _person = auth.Person;
            _objDatabase = databaseManager.GetDatabase(auth.DatabaseName);
            _callback = new MessageCallbackWrapper(serverCallback);
            // This must come after the assignments above, since it is built from _database,
            // _person, _databaseName, _objDatabase and _callback.
            _logic = new MessagesDatabaseLogicCallback(_database, _person, _databaseName, _objDatabase.ServerExtensionManager, _callback, messageCallbackPool);
        }

        public void Open(int maxNotificationCount, DateTime selectFromDate)
        {
            // Every synchronous member throws this, so callers must use the matching Async method.
            throw new InvalidOperationException("async is used instead");
        }

        public async Task OpenAsync(int maxNotificationCount, DateTime selectFromDate)
        {
            // Returns a notification (or null), the messages to notify the client about, and a
            // nullable last message date.
            var (notification, notifiableMessages, lastMessageDate) = await _logic.GetMissedMessagesAsync(maxNotificationCount, selectFromDate, _objDatabase);

            if (notification != null)
            {
                _callback.CreateNotification(notification);
                // Relies on lastMessageDate having a value whenever a notification was produced;
                // Value on an empty nullable would throw InvalidOperationException.
                _callback.UpdateLastMessageDate(lastMessageDate.Value);
            }

            // Messages are pushed even when there is no notification, and the push is skipped when
            // the list is empty.
            if (notifiableMessages.Count > 0)
                _callback.NotifyMessagesCreated(notifiableMessages);

            // Queues a set-all-sent operation for the person starting at selectFromDate, only
            // after the client has been given the notification and messages above.
            _database.EnqueueSetAllIsSent(_person.Id, selectFromDate);
        }

        public DateTime SendMessage(DMessage message)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DateTime> SendMessageAsync(DMessage message)
        {
            // The server's UTC clock overwrites any date the client set before the logic sends the
            // message, and this same stamp is returned to the caller.
            message.ServerDate = DateTime.UtcNow;
            await _logic.SendMessageAsync(message);
            return message.ServerDate.Value;
        }

        public async Task<DMessageSearchResult> SearchMessagesAsync(DMessageSearchDefinition searchDefinition)
        {
            // Fails fast with PilotServerException before any search is started.
            ValidateSearchDefinition(searchDefinition);
            return await _logic.SearchMessagesAsync(searchDefinition.Id, searchDefinition.Request);
        }

        public async Task<List<NotifiableDChatInfo>> GetNotifiableChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            // A caller can list chats only for its own person id; any other id throws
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
            // Goes through GetNotifiableChatsAsync so the same person-id check applies, then keeps
            // only each DChatInfo.
            var notifiableChats = await GetNotifiableChatsAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
            return notifiableChats.Select(x => x.DChatInfo).ToList();
        }

        public NotifiableDChatInfo GetNotifiableChat(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<NotifiableDChatInfo> GetNotifiableChatAsync(Guid chatId)
        {
            var chatInfo = await _logic.GetNotifiableChatAsync(chatId, _objDatabase);
            // A chat that is not found yields an empty placeholder instead of null. GetChatAsync
            // relies on this when it reads DChatInfo.
            if (chatInfo == null)
            {
                chatInfo = new NotifiableDChatInfo();
                chatInfo.DChatInfo = new DChatInfo();
            }

            return chatInfo;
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
            // Safe to read DChatInfo because GetNotifiablePersonalChatAsync never returns null.
            var chat = await GetNotifiablePersonalChatAsync(personId);
            return chat.DChatInfo;
        }

        public NotifiableDChatInfo GetNotifiablePersonalChat(int personId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<NotifiableDChatInfo> GetNotifiablePersonalChatAsync(int personId)
        {
            var chatInfo = await _logic.GetNotifiablePersonalChatAsync(personId);
            if (chatInfo == null)
            {
                chatInfo = new NotifiableDChatInfo();
                chatInfo.DChatInfo = new DChatInfo();
                // Unlike the chat placeholder above, the personal chat placeholder is marked as a
                // member.
                chatInfo.IsMember = true;
            }

            return chatInfo;
        }

        public DMessage GetChatCreationMessage(Guid chatId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetChatCreationMessageAsync(Guid chatId)
        {
            // Passes the session person's id, not one supplied by the caller.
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
            // The four-argument form defaults to descending order.
            return GetMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber, true);
        }

        public Tuple<List<DMessage>, int> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<Tuple<List<DMessage>, int>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder)
        {
            // The tuple's second item is always 0; only the message list comes from the database.
            return Tuple.Create(await _database.GetMessagesAsync(_person.Id, chatId, dateFromUtc, dateToUtc, maxNumber, descendingOrder), 0);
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
            // Passes the session person's id and a fixed true flag to the database.
            return await _database.GetMessagesWithAttachmentsAsync(_person.Id, chatId, fromServerDateUtc, toServerDateUtc, pageSize, true);
        }

        public List<NotifiableDChatInfo> GetRelatedChats(int personId, Guid objectId, ChatRelationType type)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            // Hands objectId and type to the logic object together with the object database.
            return _logic.GetRelatedChatsAsync(objectId, type, _objDatabase);
        }

        public bool CheckIsOnline(int personId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public Task<bool> CheckIsOnlineAsync(int personId)
        {
            // The pool lookup is synchronous and uses this session's database name with the given
            // person id; its result is wrapped in an already completed task.
            return Task.FromResult(_messageCallbackPool.CheckIsOnline(_databaseName, personId));
        }

        public DMessage GetThirdPartyMessage(string thirdPartyInfo)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetThirdPartyMessageAsync(string thirdPartyInfo)
        {
            var msg = await _database.SelectThirdPartyMessageAsync(thirdPartyInfo, _person.Id);
            return msg;
        }

        public DMessage GetMessage(Guid messageId)
        {
            throw new InvalidOperationException("async is used instead");
        }

        public async Task<DMessage> GetMessageAsync(Guid messageId)
        {
            var msg = await _database.GetMessageAsync(messageId, _person.Id);
            return msg;
        }

        public ValueTask DisposeAsync()
        {
            // Disposes the logic object first, then clears the last searched documents kept for
            // this person by the message search.
            _logic.Dispose();
            _database.MessageSearch.ClearLastSearchedDocumets(_person.Id);
            // All cleanup above runs synchronously, so an already completed ValueTask is returned.
            return ValueTask.CompletedTask;
        }

        private static void ValidateSearchDefinition(DMessageSearchDefinition searchDefinition)
        {
            // The checks run in order: an empty Id, then a null Request, then a Request with no
            // ChatIds. Only the first failure is reported.
            if (searchDefinition.Id == Guid.Empty)
            {
                throw new PilotServerException("DMessageSearchDefinition.Id is not defined");
            }

            if (searchDefinition.Request == null)
            {
                throw new PilotServerException("DMessageSearchDefinition.Request is not defined");
            }

            // Request is known to be non-null here, so only whether ChatIds has any entries is
            // checked.
            if (!searchDefinition.Request.ChatIds.Any())
            {
                throw new PilotServerException("Message search exception: ChatIds field should not be empty");
            }
        }
    }
}
