/*
 * Serves read-only queries over the SQLite message store (chats, messages, members, relations,
 * unread counts and sequence numbers) and can copy the live database into a backup file. Each
 * query type has its own ReadCommandPool, and every pool builds its selector over the one shared
 * ConnectionPool. Most public methods hand a lambda to one pool's ReadListAsync, ReadAsync,
 * ReadStructAsync or ReadDtoAsync. A few methods chain several pools, loading chats first and then
 * filling in relations and unread counts. Dispose and BackupDatabase share one lock, so the
 * connection pool cannot be torn down while a backup is using one of its connections.
 */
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
using DChat = Welletec.Pilot.DataClasses.DChat;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;

namespace Welletec.Pilot.Server
{
	public class MessagesStorageReader : IMessageStorageReader, IDisposable
	{
        /// <summary>
        /// Guards the connection pool during a backup. BackupDatabase holds it while it uses a
        /// pooled connection, and Dispose takes it before disposing anything, so neither can run
        /// while the other is in progress.
        /// </summary>
        private readonly object _backupLock = new object();
        /// <summary>
        /// Shared by every selector pool below and by BackupDatabase. It is protected so subclasses
        /// built through the protected constructor can use the pool they supplied.
        /// </summary>
        protected readonly IConnectionPool ConnectionPool;
        private readonly ReadCommandPool<ChatsSelector> _chatsSelector;
        private readonly ReadCommandPool<UnreadMessagesCountSelector> _unreadMessagesCountSelector;
        private readonly ReadCommandPool<ChatRelationsSelector> _chatRelationsSelector;
        private readonly ReadCommandPool<ChatInfoSelector> _chatInfoSelector;
        private readonly ReadCommandPool<PersonalChatInfoSelector> _personalChatInfoSelector;
        private readonly ReadCommandPool<MessagesCountSelector> _messagesCountSelector;
        private readonly ReadCommandPool<MessagesSelector> _messagesSelector;
		private readonly ReadCommandPool<AllTextMessagesWithoutRelatedSelector> _allTextMessagesSelector;
		private readonly ReadCommandPool<AllTextMessagesCountSelector> _allTextMessagesCountSelector;
		private readonly ReadCommandPool<MessageSelector> _messageSelector;
        private readonly ReadCommandPool<MessagePersonSelector> _messagePersonSelector;
        private readonly ReadCommandPool<ChatMembersSelector> _chatMembersSelector;
        private readonly ReadCommandPool<RelatedMessagesSelector> _relatedMessagesSelector;
        private readonly ReadCommandPool<ChatMemberSelector> _chatMemberSelector;
        private readonly ReadCommandPool<ChatSelector> _chatSelector;
        private readonly ReadCommandPool<PersonChatSelector> _personChatSelector;
        private readonly ReadCommandPool<LastUnreadMessageSelector> _lastUnreadMessageSelector;
        private readonly ReadCommandPool<ChatCreationMessageSelector> _chatCreationMessageSelector;
        private readonly ReadCommandPool<ChatAllMembersSelector> _chatAllMembersSelector;
        private readonly ReadCommandPool<MessagesWithAttachmentsSelector> _messagesWithAttachmentsSelector;
        private readonly ReadCommandPool<RelatedChatsSelector> _relatedChatsSelector;
        private readonly ReadCommandPool<UserInChatChecker> _userInChatChecker;
        private readonly ReadCommandPool<ThirdPartySelector> _thirdPartySelector;
        private readonly ReadCommandPool<LastMessageSequenceSelector> _lastMessageSequenceSelector;
        private readonly ReadCommandPool<TextMessagesBySequenceSelector> _textMessagesBySequenceSelector;
        private readonly ReadCommandPool<MaxSequenceUpToServerDateSelector> _lastMessageSequenceUpToDateSelector;
        private readonly ReadCommandPool<MessagesAllRangeSelector> _messagesAllRangeSelector;
        private readonly ReadCommandPool<MessagesTextRangeSelector> _messagesTextRangeSelector;

        /// <summary>
        /// Builds the connection pool from the file name before the instance exists. This is why
        /// CreateConnectionPool has to be static.
        /// </summary>
        public MessagesStorageReader(string fileName, bool readOnly) : this(CreateConnectionPool(fileName, readOnly)) { }

        /// <summary>
        /// Each pool gets a factory that creates its selector over ConnectionPool. ConnectionPool
        /// is therefore assigned first, and the lambdas read it through the field.
        /// </summary>
        protected MessagesStorageReader(IConnectionPool connectionPool)
		{
            ConnectionPool = connectionPool;
            _chatsSelector = new ReadCommandPool<ChatsSelector>(() => new ChatsSelector(ConnectionPool));
		    _unreadMessagesCountSelector = new ReadCommandPool<UnreadMessagesCountSelector>(() => new UnreadMessagesCountSelector(ConnectionPool));
            _chatRelationsSelector = new ReadCommandPool<ChatRelationsSelector>(() => new ChatRelationsSelector(ConnectionPool));
            _chatInfoSelector = new ReadCommandPool<ChatInfoSelector>(() => new ChatInfoSelector(ConnectionPool));
            _personalChatInfoSelector = new ReadCommandPool<PersonalChatInfoSelector>(() => new PersonalChatInfoSelector(ConnectionPool));
            _messagesCountSelector = new ReadCommandPool<MessagesCountSelector>(() => new MessagesCountSelector(ConnectionPool));
            _messagesSelector = new ReadCommandPool<MessagesSelector>(() => new MessagesSelector(ConnectionPool));
            _allTextMessagesCountSelector = new ReadCommandPool<AllTextMessagesCountSelector>(() => new AllTextMessagesCountSelector(ConnectionPool));
			_allTextMessagesSelector = new ReadCommandPool<AllTextMessagesWithoutRelatedSelector>(() => new AllTextMessagesWithoutRelatedSelector(ConnectionPool));
            _messagePersonSelector = new ReadCommandPool<MessagePersonSelector>(() => new MessagePersonSelector(ConnectionPool));
            _chatMembersSelector = new ReadCommandPool<ChatMembersSelector>(() => new ChatMembersSelector(ConnectionPool));
            _relatedMessagesSelector = new ReadCommandPool<RelatedMessagesSelector>(() => new RelatedMessagesSelector(ConnectionPool));
            _chatMemberSelector = new ReadCommandPool<ChatMemberSelector>(() => new ChatMemberSelector(ConnectionPool));
            _chatSelector = new ReadCommandPool<ChatSelector>(() => new ChatSelector(ConnectionPool));
            _personChatSelector = new ReadCommandPool<PersonChatSelector>(() => new PersonChatSelector(ConnectionPool));
            _lastUnreadMessageSelector = new ReadCommandPool<LastUnreadMessageSelector>(() => new LastUnreadMessageSelector(ConnectionPool));
            _chatCreationMessageSelector = new ReadCommandPool<ChatCreationMessageSelector>(() => new ChatCreationMessageSelector(ConnectionPool));
            _chatAllMembersSelector = new ReadCommandPool<ChatAllMembersSelector>(() => new ChatAllMembersSelector(ConnectionPool));
            _messagesWithAttachmentsSelector = new ReadCommandPool<MessagesWithAttachmentsSelector>(() => new MessagesWithAttachmentsSelector(ConnectionPool));
            _relatedChatsSelector = new ReadCommandPool<RelatedChatsSelector>(() => new RelatedChatsSelector(ConnectionPool));
            _userInChatChecker = new ReadCommandPool<UserInChatChecker>(() => new UserInChatChecker(ConnectionPool));
            _messageSelector = new ReadCommandPool<MessageSelector>(() => new MessageSelector(ConnectionPool));
            _thirdPartySelector = new ReadCommandPool<ThirdPartySelector>(() => new ThirdPartySelector(ConnectionPool));
            _lastMessageSequenceSelector = new ReadCommandPool<LastMessageSequenceSelector>(() => new LastMessageSequenceSelector(ConnectionPool));
            _textMessagesBySequenceSelector = new ReadCommandPool<TextMessagesBySequenceSelector>(() => new TextMessagesBySequenceSelector(ConnectionPool));
            _lastMessageSequenceUpToDateSelector = new ReadCommandPool<MaxSequenceUpToServerDateSelector>(() => new MaxSequenceUpToServerDateSelector(ConnectionPool));
            _messagesAllRangeSelector = new ReadCommandPool<MessagesAllRangeSelector>(() => new MessagesAllRangeSelector(ConnectionPool));
            _messagesTextRangeSelector = new ReadCommandPool<MessagesTextRangeSelector>(() => new MessagesTextRangeSelector(ConnectionPool));
        }

        /// <summary>
        /// Runs under _backupLock, so a running BackupDatabase finishes before its connection pool
        /// is disposed. The selector pools are disposed before ConnectionPool because their
        /// selectors were built over it.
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
                _lastMessageSequenceSelector.Dispose();
                _textMessagesBySequenceSelector.Dispose();
                _lastMessageSequenceUpToDateSelector.Dispose();
                _messagesAllRangeSelector.Dispose();
                _messagesTextRangeSelector.Dispose();
                // Disposed last, after every pool whose selectors depend on it.
                ConnectionPool.Dispose();
            }
        }

		/// <summary>
		/// Chat summaries for a person, optionally filtered by server time window, limited by topN
		/// and optionally skipping object-related chats. All these arguments go straight to
		/// ChatsSelector.
		/// </summary>
		public async Task<List<NotifiableDChatInfo>> LoadChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated)
		{
		    var chats = await _chatsSelector.ReadListAsync(x => x.ExecuteAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated));
            // Enriches each chat in turn with two more reads, awaited one after another. A list of
            // 20 chats therefore costs 41 reads: one for the list plus two per chat.
            foreach (var dChatInfo in chats)
            {
                // Relations are not part of the chat list query and are fetched per chat id.
                dChatInfo.DChatInfo.Relations = await _chatRelationsSelector.ReadListAsync(x => x.ExecuteAsync(dChatInfo.DChatInfo.Chat.Id));
                // Related messages are attached to the last message only, through the same
                // GetRelatedMessagesAsync that callers can use directly.
                dChatInfo.DChatInfo.LastMessage.RelatedMessages = await GetRelatedMessagesAsync(dChatInfo.DChatInfo.LastMessage.Id);
            }
            return chats.AsList();
		}

		/// <summary>
		/// Single chat as seen by personId, with that person's unread message and mention counts
		/// and the chat's relations filled in.
		/// </summary>
		public async Task<NotifiableDChatInfo> LoadChatAsync(Guid chatId, int personId)
		{
            var chatInfo = await _chatInfoSelector.ReadAsync(async x => await x.ExecuteAsync(chatId, personId));
            // An unknown chat, or one the person cannot see, yields a wrapper around an empty
            // DChatInfo rather than null. Callers must check the contents, not the reference.
            if (chatInfo == null)
                return new NotifiableDChatInfo { DChatInfo = new DChatInfo() };
            
            // One read returns both counters as a tuple, which is split into the two fields below.
            var count = await _unreadMessagesCountSelector.ReadStructAsync(async x => await x.ExecuteAsync(chatId, personId));
            chatInfo.DChatInfo.UnreadMessagesNumber = count.unreadMessagesCount;
            chatInfo.DChatInfo.UnreadMentionsNumber = count.unreadMentionsCount;
            chatInfo.DChatInfo.Relations = await _chatRelationsSelector.ReadListAsync(x => x.ExecuteAsync(chatId));
            return chatInfo;
		}

		/// <summary>
		/// Finds the personal chat through personId and currentPersonId. The unread counts below
		/// are measured for currentPersonId, using the id of the chat that was found.
		/// </summary>
		public async Task<DChatInfo> LoadPersonalChatAsync(int personId, int currentPersonId)
		{
            var chatInfo = await _personalChatInfoSelector.ReadDtoAsync(async x => await x.ExecuteAsync(personId, currentPersonId));
            // Like LoadChatAsync, a missing chat returns an empty DChatInfo instead of null, and
            // the follow-up reads are skipped.
            if (chatInfo == null)
                return new DChatInfo();
            
            var count = await _unreadMessagesCountSelector.ReadStructAsync(async x => await x.ExecuteAsync(chatInfo.Chat.Id, currentPersonId));
            chatInfo.UnreadMessagesNumber = count.unreadMessagesCount;
            chatInfo.UnreadMentionsNumber = count.unreadMentionsCount;
            chatInfo.Relations = await _chatRelationsSelector.ReadListAsync(x => x.ExecuteAsync(chatInfo.Chat.Id));
            return chatInfo;
		}

		/// <summary>
		/// Count of messages in one chat within the date range. Passing null for personId or type
		/// leaves it to the selector; both are forwarded unchanged.
		/// </summary>
		public async Task<int> GetMessagesCountAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, MessageType? type = null)
		{
            return await _messagesCountSelector.ReadStructAsync(x => x.ExecuteAsync(chatId, dateFromUtc, dateToUtc, personId, type));
		}

		/// <summary>
		/// Messages of one chat within the date range, capped at maxCount and newest first unless
		/// descendingOrder is false.
		/// </summary>
		public async Task<List<DMessage>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder = true)
		{
            return await _messagesSelector.ReadListAsync(x => x.SelectAsync(chatId, dateFromUtc, dateToUtc, maxCount, descendingOrder));
		}
	    
        /// <summary>
        /// Messages of every chat and type with a server time in (dateFrom, dateTo], newest first.
        /// </summary>
        public Task<List<DMessage>> GetMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            // Returns the pool's task directly without awaiting, so any failure surfaces to the
            // caller's await as it does in the async methods.
            return _messagesAllRangeSelector.ReadListAsync(x => x.ExecuteAsync(dateFromUtc, dateToUtc, maxCount));
        }

        /// <summary>
        /// Messages of the searchable types with a server time in (dateFrom, dateTo].
        /// </summary>
        public Task<List<DMessage>> GetTextMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return _messagesTextRangeSelector.ReadListAsync(x => x.ExecuteAsync(dateFromUtc, dateToUtc, maxCount));
        }

        /// <summary>
        /// Each row pairs a message with a chat member record. personId and fromDate are forwarded
        /// to MessagePersonSelector as given.
        /// </summary>
        public async Task<List<(DMessage, DChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate)
        {
            return await _messagePersonSelector.ReadListAsync(x => x.ExecuteAsync(personId, fromDate));
        }
        
        /// <summary>
        /// Full member records, with deleted members and viewers included only when their flags are
        /// set. The overload below returns ids only, through a different selector.
        /// </summary>
        public async Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc, bool withDeleted = false, bool withViewers = false)
        {
            return await _chatMembersSelector.ReadListAsync(x => x.SelectAsync(chatId, fromDateUtc, withDeleted, withViewers));
        }

	    /// <summary>
	    /// Takes only a chat id and returns bare person ids from ChatAllMembersSelector. Unlike the
	    /// overload above, it takes no date or flag filters.
	    /// </summary>
	    public async Task<List<int>> GetChatMembersAsync(Guid chatId)
	    {
	        return await _chatAllMembersSelector.ReadListAsync(x => x.ExecuteAsync(chatId));
	    }

        /// <summary>
        /// Also used by LoadChatsAsync to fill each chat's last message.
        /// </summary>
        public async Task<List<DMessage>> GetRelatedMessagesAsync(Guid messageId)
        {
            return await _relatedMessagesSelector.ReadListAsync( async x => await x.ExecuteAsync(messageId));
        }

        /// <summary>
        /// Single-row lookups such as this go through ReadDtoAsync, and the result object comes
        /// straight from the selector.
        /// </summary>
        public async Task<DChatMember> GetChatMemberAsync(Guid chatId, int personId)
        {
            return await _chatMemberSelector.ReadDtoAsync(x => x.ExecuteAsync(chatId, personId));
        }
        
        /// <summary>
        /// Overloaded by the SelectChatAsync below, which takes a person id and returns a
        /// DPersonChat from a different selector.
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
            return await _messagesWithAttachmentsSelector.ReadListAsync(x => 
                x.SelectAsync(chatId, fromServerDateUtc, toServerDateUtc, pageSize, descendingOrder));
        }

        /// <summary>
        /// Chats the person has that are linked to objectId with the given relation type. As in
        /// LoadChatsAsync, relations are loaded per chat afterwards, costing one extra read per
        /// chat, but related messages are not loaded here.
        /// </summary>
        public async Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            var chats = await _relatedChatsSelector.ReadListAsync(x => x.SelectAsync(personId, objectId, type));
            foreach (var dChatInfo in chats)
            {
                dChatInfo.DChatInfo.Relations = await _chatRelationsSelector.ReadListAsync(x => x.ExecuteAsync(dChatInfo.DChatInfo.Chat.Id));
            }
            return chats.AsList();
        }

        /// <summary>
        /// Membership test. The boolean comes from UserInChatChecker through ReadStructAsync.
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
		/// Page of text messages selected by limit and offset. The cancellation token is passed
		/// into the selector call.
		/// </summary>
		public async Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset, CancellationToken ct)
		{
			return await _allTextMessagesSelector.ReadListAsync(x => x.ExecuteAsync(limit, offset, ct));
		}
        
        /// <summary>
        /// Maps a third-party info string to a message id through ReadStructAsync, so the result is
        /// a Guid value and never a null reference.
        /// </summary>
        public async Task<Guid> SelectThirdPartyMessageAsync(string thirdPartyInfo)
        {
            return await _thirdPartySelector.ReadStructAsync(x => x.ExecuteAsync(thirdPartyInfo));
        }

        /// <summary>
        /// Per-person view of a chat, read through ReadAsync. Not to be confused with the DChat
        /// overload above.
        /// </summary>
        public async Task<DPersonChat> SelectChatAsync(Guid chatId, int personId)
        {
            return await _personChatSelector.ReadAsync(x => x.ExecuteAsync(chatId, personId));
        }
    
        /// <summary>
        /// Despite its name, this reads AllTextMessagesCountSelector, the same count source that
        /// pairs with LoadAllTextMessagesAsync.
        /// </summary>
        public Task<long> GetAllMessagesCountAsync() => _allTextMessagesCountSelector.ReadStructAsync(x => x.SelectAsync());
        public Task<long> GetLastMessageSequenceAsync() => _lastMessageSequenceSelector.ReadAsync(x => x.ExecuteAsync());
        /// <summary>
        /// The two sequence bounds and maxCount are forwarded to TextMessagesBySequenceSelector
        /// unchanged. Paired with GetLastMessageSequenceAsync, a caller can page through the store
        /// by sequence number.
        /// </summary>
        public async Task<IReadOnlyList<DMessage>> GetTextMessagesBySequenceAsync(long fromExclusive, long toInclusive, int maxCount) =>
            await _textMessagesBySequenceSelector.ReadListAsync(x => x.ExecuteAsync(fromExclusive, toInclusive, maxCount));
        /// <summary>
        /// Highest message sequence whose server date does not pass upToUtc. It can be used as the
        /// upper bound for GetTextMessagesBySequenceAsync.
        /// </summary>
        public Task<long> GetMaxSequenceUpToServerDateAsync(DateTime upToUtc) => _lastMessageSequenceUpToDateSelector.ReadAsync(x => x.ExecuteAsync(upToUtc));

        /// <summary>
        /// Copies the whole main database into a file opened with DatabaseSettings' connection
        /// string for backupname. It holds _backupLock for the duration, so Dispose cannot close
        /// the pool mid-copy.
        /// </summary>
        public void BackupDatabase(string backupname)
        {
            lock (_backupLock)
            {
                var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(backupname);
                using (var destination = new SQLiteConnection(connectionStringBuilder.ConnectionString))
                {
                    // The destination connection must be open before System.Data.SQLite's
                    // BackupDatabase can write to it.
                    destination.Open();
                    // Borrows one connection from the pool as the source, so the backup reads the
                    // same database the selectors query.
                    ConnectionPool.UseConnection(connection =>
                    {
                        // Copies main to main with a page count of -1, meaning all pages in a
                        // single step. There is no progress callback and the retry delay is -1.
                        connection.BackupDatabase(destination, "main", "main", -1, null, -1);
                    });
                    // Closed explicitly before the using block disposes the connection, so the
                    // backup file is released once the copy completes.
                    destination.Close();
                }
            }
        }

        /// <summary>
        /// The factory is stored in the pool rather than run here. Each time the pool invokes it, a
        /// new DatabaseConnector opens the same file with the same readOnly flag.
        /// </summary>
        private static IConnectionPool CreateConnectionPool(string filename, bool readOnly)
        {
            return new ConnectionPool(() => new DatabaseConnector().Connect(filename, readOnly));
        }
    }
}
