/*
 * Serves read-only queries over a SQLite message store by borrowing a pooled query object from one
 * of the ReadCommandPool fields, running it, and returning DTOs, lists or scalar values. Every
 * query pool builds its objects over one shared connection pool. That connection pool is either
 * created from a file name and read-only flag or supplied by a derived type. Some chat loaders
 * chain queries: they read the chat rows first, then fill each chat's relations and, in one case,
 * the last message's related messages, one await at a time. One lock object serializes
 * BackupDatabase and Dispose so the two cannot overlap.
 */
namespace Welletec.Pilot.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading;
    using System.Threading.Tasks;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Core;
    using Welletec.Pilot.Server.Messages;

    /// <summary>
    /// Dispose also disposes the connection pool, including one handed in through the protected
    /// constructor by a derived type.
    /// </summary>
    public class MessagesStorageReader : IMessageStorageReader, IDisposable
    {
        /// <summary>
        /// for a direct connection set readOnly = false!
        /// </summary>
        public MessagesStorageReader(string fileName, bool readOnly) : this(CreateConnectionPool(fileName, readOnly))
        {
        }

        /// <summary>
        /// Only BackupDatabase and Dispose take this lock; the query methods do not, so queries can
        /// still run while a backup is copying.
        /// </summary>
        readonly object _backupLock = new object();
        /// <summary>
        /// Protected so derived types can run their own work on the same connections; every
        /// selector factory reads it through this.ConnectionPool.
        /// </summary>
        protected readonly IConnectionPool ConnectionPool;

        /// <summary>
        /// Each field below is a pool for exactly one query type, built in the constructor from a
        /// factory lambda over the shared connection pool; the public methods below are thin
        /// wrappers that pick the matching pool.
        /// </summary>
        readonly ReadCommandPool<ChatsSelector> _chatsSelector;
        readonly ReadCommandPool<UnreadMessagesCountSelector> _unreadMessagesCountSelector;
        readonly ReadCommandPool<ChatRelationsSelector> _chatRelationsSelector;
        readonly ReadCommandPool<ChatInfoSelector> _chatInfoSelector;
        readonly ReadCommandPool<PersonalChatInfoSelector> _personalChatInfoSelector;
        readonly ReadCommandPool<MessagesCountSelector> _messagesCountSelector;
        readonly ReadCommandPool<MessagesTextRangeSelector> _messagesTextRangeSelector;
        readonly ReadCommandPool<MessagesSelector> _messagesSelector;
        readonly ReadCommandPool<MessagesAllRangeSelector> _messagesAllRangeSelector;
        readonly ReadCommandPool<AllTextMessagesWithoutRelatedSelector> _allTextMessagesSelector;
        readonly ReadCommandPool<AllTextMessagesCountSelector> _allTextMessagesCountSelector;
        readonly ReadCommandPool<MessageSelector> _messageSelector;
        readonly ReadCommandPool<MessagePersonSelector> _messagePersonSelector;
        readonly ReadCommandPool<ChatMembersSelector> _chatMembersSelector;
        readonly ReadCommandPool<RelatedMessagesSelector> _relatedMessagesSelector;
        readonly ReadCommandPool<ChatMemberSelector> _chatMemberSelector;
        readonly ReadCommandPool<ChatSelector> _chatSelector;
        readonly ReadCommandPool<PersonChatSelector> _personChatSelector;
        readonly ReadCommandPool<LastUnreadMessageSelector> _lastUnreadMessageSelector;
        readonly ReadCommandPool<ChatCreationMessageSelector> _chatCreationMessageSelector;
        readonly ReadCommandPool<ChatAllMembersSelector> _chatAllMembersSelector;
        readonly ReadCommandPool<MessagesWithAttachmentsSelector> _messagesWithAttachmentsSelector;
        readonly ReadCommandPool<RelatedChatsSelector> _relatedChatsSelector;
        readonly ReadCommandPool<UserInChatChecker> _userInChatChecker;
        readonly ReadCommandPool<ThirdPartySelector> _thirdPartySelector;

        /// <summary>
        /// ConnectionPool is assigned first because every factory lambda reads this.ConnectionPool,
        /// so it must already be set by the time any pool calls its factory.
        /// </summary>
        protected MessagesStorageReader(IConnectionPool connectionPool)
        {
            this.ConnectionPool = connectionPool;
            this._chatsSelector = 
                new ReadCommandPool<ChatsSelector>(() => new ChatsSelector(this.ConnectionPool));
            this._unreadMessagesCountSelector =
                new ReadCommandPool<UnreadMessagesCountSelector>(() => new UnreadMessagesCountSelector(this.ConnectionPool));
            this._chatRelationsSelector =
                new ReadCommandPool<ChatRelationsSelector>(() => new ChatRelationsSelector(this.ConnectionPool));
            this._chatInfoSelector =
                new ReadCommandPool<ChatInfoSelector>(() => new ChatInfoSelector(this.ConnectionPool));
            this._personalChatInfoSelector =
                new ReadCommandPool<PersonalChatInfoSelector>(() => new PersonalChatInfoSelector(this.ConnectionPool));
            this._messagesCountSelector =
                new ReadCommandPool<MessagesCountSelector>(() => new MessagesCountSelector(this.ConnectionPool));
            this._messagesSelector =
                new ReadCommandPool<MessagesSelector>(() => new MessagesSelector(this.ConnectionPool));
            this._allTextMessagesCountSelector =
                new ReadCommandPool<AllTextMessagesCountSelector>(() => new AllTextMessagesCountSelector(this.ConnectionPool));
            this._messagesAllRangeSelector =
                new ReadCommandPool<MessagesAllRangeSelector>(() => new MessagesAllRangeSelector(this.ConnectionPool));
            this._allTextMessagesSelector =
                new ReadCommandPool<AllTextMessagesWithoutRelatedSelector>(() => new AllTextMessagesWithoutRelatedSelector(this.ConnectionPool));
            this._messagePersonSelector =
                new ReadCommandPool<MessagePersonSelector>(() => new MessagePersonSelector(this.ConnectionPool));
            this._chatMembersSelector =
                new ReadCommandPool<ChatMembersSelector>(() => new ChatMembersSelector(this.ConnectionPool));
            this._relatedMessagesSelector =
                new ReadCommandPool<RelatedMessagesSelector>(() => new RelatedMessagesSelector(this.ConnectionPool));
            this._chatMemberSelector =
                new ReadCommandPool<ChatMemberSelector>(() => new ChatMemberSelector(this.ConnectionPool));
            this._chatSelector =
                new ReadCommandPool<ChatSelector>(() => new ChatSelector(this.ConnectionPool));
            this._personChatSelector =
                new ReadCommandPool<PersonChatSelector>(() => new PersonChatSelector(this.ConnectionPool));
            this._lastUnreadMessageSelector =
                new ReadCommandPool<LastUnreadMessageSelector>(() => new LastUnreadMessageSelector(this.ConnectionPool));
            this._chatCreationMessageSelector =
                new ReadCommandPool<ChatCreationMessageSelector>(() => new ChatCreationMessageSelector(this.ConnectionPool));
            this._chatAllMembersSelector =
                new ReadCommandPool<ChatAllMembersSelector>(() => new ChatAllMembersSelector(this.ConnectionPool));
            this._messagesWithAttachmentsSelector =
                new ReadCommandPool<MessagesWithAttachmentsSelector>(() => new MessagesWithAttachmentsSelector(this.ConnectionPool));
            this._relatedChatsSelector =
                new ReadCommandPool<RelatedChatsSelector>(() => new RelatedChatsSelector(this.ConnectionPool));
            this._userInChatChecker =
                new ReadCommandPool<UserInChatChecker>(() => new UserInChatChecker(this.ConnectionPool));
            this._messageSelector = 
                new ReadCommandPool<MessageSelector>(() => new MessageSelector(this.ConnectionPool));
            this._thirdPartySelector = 
                new ReadCommandPool<ThirdPartySelector>(() => new ThirdPartySelector(this.ConnectionPool));
            this._messagesTextRangeSelector = 
                new ReadCommandPool<MessagesTextRangeSelector>(() => new MessagesTextRangeSelector(this.ConnectionPool));

        }

        /// <summary>
        /// Taking the backup lock makes a running BackupDatabase finish before anything it uses is
        /// disposed; a backup started afterwards will find disposed pools.
        /// </summary>
        public virtual void Dispose()
        {
            lock (_backupLock)
            {
                _chatsSelector.Dispose();
                _unreadMessagesCountSelector.Dispose();
                _chatRelationsSelector.Dispose();
                _chatInfoSelector.Dispose();
                _personalChatInfoSelector.Dispose();
                _messagesCountSelector.Dispose();
                _messagesSelector.Dispose();
                _allTextMessagesSelector.Dispose();
                _messagePersonSelector.Dispose();
                _chatMembersSelector.Dispose();
                _messagesAllRangeSelector.Dispose();
                _relatedMessagesSelector.Dispose();
                _chatMemberSelector.Dispose();
                _chatSelector.Dispose();
                _personChatSelector.Dispose();
                _allTextMessagesCountSelector.Dispose();
                _lastUnreadMessageSelector.Dispose();
                _chatCreationMessageSelector.Dispose();
                _chatAllMembersSelector.Dispose();
                _relatedChatsSelector.Dispose();
                _messagesWithAttachmentsSelector.Dispose();
                _userInChatChecker.Dispose();
                _thirdPartySelector.Dispose();
                _messageSelector.Dispose();
                _messagesTextRangeSelector.Dispose();
                // The connection pool goes last, after every selector pool whose objects were
                // built over it.
                this.ConnectionPool.Dispose();
            }
        }

        /// <summary>
        /// Reads the chat rows first, then issues two more queries per chat, its relations and the
        /// related messages of its last message, awaited one after another; with topN = 20 that is
        /// up to 1 + 2 × 20 = 41 queries.
        /// </summary>
        public async Task<List<NotifiableDChatInfo>> LoadChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated)
        {
            var chats = await _chatsSelector.ReadListAsync<NotifiableDChatInfo>(x => x.ExecuteAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated));

            foreach (var dChatInfo in chats)
            {
                var chatInfo = dChatInfo.DChatInfo;
                chatInfo.Relations = await _chatRelationsSelector.ReadListAsync<DChatRelation>(x => x.ExecuteAsync(dChatInfo.DChatInfo.Chat.Id));
                // Each returned chat must carry a LastMessage, since its Id is read here without a
                // check.
                dChatInfo.DChatInfo.LastMessage.RelatedMessages = await GetRelatedMessagesAsync(dChatInfo.DChatInfo.LastMessage.Id);
            }

            return chats.AsList();
        }

        /// <summary>
        /// Fills one chat in three steps: the chat row, then both unread counters from a single
        /// query, then its relations; the later steps run only if the first finds a row.
        /// </summary>
        public async Task<NotifiableDChatInfo> LoadChatAsync(Guid chatId, int personId)
        {
            var chatInfo = await _chatInfoSelector.ReadDtoAsync<NotifiableDChatInfo>(async x => await x.ExecuteAsync(chatId, personId));
            // When no row matches, callers get a non-null wrapper around an empty DChatInfo with
            // no counters or relations filled, instead of null.
            if (chatInfo == null) return new NotifiableDChatInfo() { DChatInfo = new DChatInfo() };

            (chatInfo.DChatInfo.UnreadMessagesNumber, chatInfo.DChatInfo.UnreadMentionsNumber) = await _unreadMessagesCountSelector.ReadStructAsync(async x => await x.ExecuteAsync(chatId, personId));
            chatInfo.DChatInfo.Relations = await _chatRelationsSelector.ReadListAsync<DChatRelation>(x => x.ExecuteAsync(chatId));

            return chatInfo;
        }

        /// <summary>
        /// The follow-up queries use the chat id found by the first query, and the unread counters
        /// are computed for currentPersonId, not personId.
        /// </summary>
        public async Task<DChatInfo> LoadPersonalChatAsync(int personId, int currentPersonId)
        {
            var chatInfo = await _personalChatInfoSelector.ReadDtoAsync<DChatInfo>(async x => await x.ExecuteAsync(personId, currentPersonId));
            // As in LoadChatAsync, a missing chat yields an empty DChatInfo rather than null.
            if (chatInfo == null) return new DChatInfo();

            (chatInfo.UnreadMessagesNumber, chatInfo.UnreadMentionsNumber) = await _unreadMessagesCountSelector.ReadStructAsync(async x => await x.ExecuteAsync(chatInfo.Chat.Id, currentPersonId));
            chatInfo.Relations = await _chatRelationsSelector.ReadListAsync<DChatRelation>(x => x.ExecuteAsync(chatInfo.Chat.Id));

            return chatInfo;
        }

        /// <summary>
        /// personId and type are passed to the query unchanged, null included, so how an absent
        /// filter is handled is up to MessagesCountSelector.
        /// </summary>
        public async Task<int> GetMessagesCountAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, MessageType? type = null)
        {
            return await _messagesCountSelector.ReadStructAsync(x => x.ExecuteAsync(chatId, dateFromUtc, dateToUtc, personId, type));
        }

        /// <summary>
        /// Returns the pool's task without awaiting it, so there is no extra async state machine;
        /// faults surface where the caller awaits.
        /// </summary>
        public Task<List<DMessage>> GetTextMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return _messagesTextRangeSelector.ReadListAsync(x => x.ExecuteAsync(dateFromUtc, dateToUtc, maxCount));
        }

        /// <summary>
        /// Scoped to one chat and newest first unless descendingOrder is false; the overload below
        /// has no chat id and uses a different selector across the whole store.
        /// </summary>
        public async Task<List<DMessage>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder = true)
        {
            return await _messagesSelector.ReadListAsync(x => x.SelectAsync(chatId, dateFromUtc, dateToUtc, maxCount, descendingOrder));
        }

        public Task<List<DMessage>> GetMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return _messagesAllRangeSelector.ReadListAsync(x => x.ExecuteAsync(dateFromUtc, dateToUtc, maxCount));
        }

        /// <summary>
        /// Each result pairs a message with a chat member record from the same row of
        /// MessagePersonSelector.
        /// </summary>
        public async Task<List<(DMessage Message, DChatMember ChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate)
        {
            return await _messagePersonSelector.ReadListAsync(x => x.ExecuteAsync(personId, fromDate));
        }

        /// <summary>
        /// This overload returns full member records for one chat, with deleted members and viewers
        /// excluded unless the flags ask for them.
        /// </summary>
        public async Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc, bool withDeleted = false, bool withViewers = false)
        {
            return await _chatMembersSelector.ReadListAsync(x => x.SelectAsync(chatId, fromDateUtc, withDeleted, withViewers));
        }

        /// <summary>
        /// The single-argument overload returns only person ids, read by a separate query that has
        /// no date or deleted filters.
        /// </summary>
        public async Task<List<int>> GetChatMembersAsync(Guid chatId)
        {
            return await _chatAllMembersSelector.ReadListAsync(x => x.ExecuteAsync(chatId));
        }

        /// <summary>
        /// Also called once per chat by LoadChatsAsync to fill the last message's related messages.
        /// </summary>
        public async Task<List<DMessage>> GetRelatedMessagesAsync(Guid messageId)
        {
            return await _relatedMessagesSelector.ReadListAsync(async x => await x.ExecuteAsync(messageId));
        }

        public async Task<DChatMember> GetChatMemberAsync(Guid chatId, int personId)
        {
            return await _chatMemberSelector.ReadDtoAsync(x => x.ExecuteAsync(chatId, personId));
        }

        /// <summary>
        /// Looks up a chat by id alone; the SelectChatAsync overload taking a person id uses
        /// another selector and returns a per-person record.
        /// </summary>
        public async Task<DChat> SelectChatAsync(Guid id)
        {
            return await _chatSelector.ReadDtoAsync(x => x.ExecuteAsync(id));
        }


        public async Task<DMessage> GetLastUnreadMessageAsync(Guid chatId, int personId)
        {
            return await _lastUnreadMessageSelector.ReadDtoAsync(x => x.ExecuteAsync(chatId, personId));
        }

        public async Task<DMessage> GetChatCreationMessageAsync(Guid chatId)
        {
            return await _chatCreationMessageSelector.ReadDtoAsync(x => x.ExecuteAsync(chatId));
        }

        public async Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, bool descendingOrder)
        {
            return await _messagesWithAttachmentsSelector.ReadListAsync(x => x.SelectAsync(chatId, fromServerDateUtc, toServerDateUtc, pageSize, descendingOrder));
        }

        /// <summary>
        /// Works like LoadChatsAsync but fills only relations, not related messages, so it costs 1
        /// + N queries for N chats.
        /// </summary>
        public async Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            var chats = await _relatedChatsSelector.ReadListAsync(x => x.SelectAsync(personId, objectId, type));

            foreach (var dChatInfo in chats)
            {
                var chatInfo = dChatInfo.DChatInfo;
                chatInfo.Relations = await _chatRelationsSelector.ReadListAsync(x => x.ExecuteAsync(dChatInfo.DChatInfo.Chat.Id));
            }

            return chats.AsList();
        }

        /// <summary>
        /// The membership answer comes back as a plain bool through ReadStructAsync.
        /// </summary>
        public async Task<bool> CheckIfUserInChatAsync(int personId, Guid chatId)
        {
            return await _userInChatChecker.ReadStructAsync(x => x.ExecuteAsync(personId, chatId));
        }

        public async Task<DMessage> LoadMessageAsync(Guid messageId)
        {
            return await _messageSelector.ReadDtoAsync(x => x.ExecuteAsync(messageId));
        }

        /// <summary>
        /// Paging is by limit and offset, both long; the token is forwarded only to the query
        /// itself.
        /// </summary>
        public async Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset, CancellationToken ct)
        {
            return await _allTextMessagesSelector.ReadListAsync(x => x.ExecuteAsync(limit, offset, ct));
        }

        public async Task<Guid> SelectThirdPartyMessageAsync(string thirdPartyInfo)
        {
            return await _thirdPartySelector.ReadStructAsync(x => x.ExecuteAsync(thirdPartyInfo));
        }

        /// <summary>
        /// Uses the pool's ReadAsync rather than ReadDtoAsync, unlike the other single-record
        /// lookups.
        /// </summary>
        public async Task<DPersonChat> SelectChatAsync(Guid chatId, int personId)
        {
            return await _personChatSelector.ReadAsync(x => x.ExecuteAsync(chatId, personId));
        }


        /// <summary>
        /// Returns the pool's task directly, like GetTextMessagesAsync; the long result matches the
        /// long limit and offset used by LoadAllTextMessagesAsync.
        /// </summary>
        public Task<long> GetAllMessagesCountAsync()
        {
            return _allTextMessagesCountSelector.ReadStructAsync(x => x.SelectAsync());
        }

        /// <summary>
        /// Database backup. Method is very slow which may cause timeout.
        /// </summary>
        public void BackupDatabase(string backupname)
        {
            // Holding the lock stops Dispose from tearing down the connection pool while the copy
            // is running.
            lock (_backupLock)
            {
                // The destination connection string comes from the backup name through
                // DatabaseSettings, so the same settings apply to the copy as to the live
                // database.
                var builder = DatabaseSettings.GetConnectionStringBuilder(backupname);
                using (var destination = new SQLiteConnection(builder.ConnectionString))
                {
                    destination.Open();
                    // Borrows one source connection from the pool and copies its main database
                    // into the destination's main database; with a page count of -1
                    // System.Data.SQLite copies all pages in a single step, and no progress
                    // callback is passed.
                    ConnectionPool.UseConnection(connection => { connection.BackupDatabase(destination, "main", "main", -1, null, -1); });
                    destination.Close();
                }
            }
        }

        /// <summary>
        /// Static because it runs in the public constructor's this(...) initializer, before the
        /// instance exists; it hands the pool a factory rather than a connection, so every
        /// connection it opens uses the same file and read-only flag.
        /// </summary>
        private static IConnectionPool CreateConnectionPool(string filename, bool readOnly)
        {
            return new ConnectionPool(() => new DatabaseConnector().Connect(filename, readOnly));
        }
    }
}
