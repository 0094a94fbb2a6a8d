using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Reads the chat store through a pooled data source; every public call opens its own
    /// connection and disposes it before the returned task completes. Dispose does nothing, so the
    /// data source stays owned by the caller.
    /// </summary>
    public class MessageStorageReaderPg : IMessageStorageReader, IDisposable
    {
        protected NpgsqlDataSource _dataSource;
        public MessageStorageReaderPg(NpgsqlDataSource dataSource)
        {
            this._dataSource = dataSource;
        }
        /// <summary>
        /// Runs one unit of work on a freshly opened connection. The connection is disposed only
        /// after the awaited action finishes, so the action must not hand the connection or a live
        /// reader out beyond its own await.
        /// </summary>
        protected virtual async Task<T> UseConnectionAsync<T>(Func<NpgsqlConnection, Task<T>> action)
        {
            using var connection = this._dataSource.CreateConnection();
            await connection.OpenAsync();
            return await action(connection);
        }

        /// <summary>
        /// Loads a page of chats, then attaches relations and the last message's related messages
        /// to each one. All of this shares one connection, so the per-chat queries run one after
        /// another: a page of N chats costs 2N+1 round trips.
        /// </summary>
        public Task<List<NotifiableDChatInfo>> LoadChatsAsync(int personId, DateTime fromDateTimeServer,
            DateTime toDateTimeServer, int topN, bool skipObjectRelated)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var chatsSelector = new ChatsSelector(connection);
                using var chatRelationsSelector = new ChatRelationsSelector(connection);                                   
                var chats = await chatsSelector.SelectAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);

                // Both loops reuse the selectors created above, which is why they are disposed
                // only after the whole loop finishes.
                foreach (var chat in chats)
                {
                    var chatInfo = chat.DChatInfo;
                    chatInfo.Relations = await chatRelationsSelector.SelectAsync(chat.DChatInfo.Chat.Id);

                    // Assumes every returned chat has a last message; a chat without one would
                    // throw here.
                    var message = chat.DChatInfo.LastMessage;
                    message.RelatedMessages = await this.GetRelatedMessagesAsync(chat.DChatInfo.LastMessage.Id, connection);                    
                }
                return chats;
            });
        }

        /// <summary>
        /// Overload that runs on a connection the caller already holds, so LoadChatsAsync does not
        /// open a second connection for every chat.
        /// </summary>
        public async Task<List<DMessage>> GetRelatedMessagesAsync(Guid messageId, NpgsqlConnection connection)
        {
            using var selector = new RelatedMessagesSelector(connection);

            return await selector.SelectAsync(messageId);
        }

        /// <summary>
        /// Returns an empty NotifiableDChatInfo rather than null when the chat is not found.
        /// Callers must check for an empty Chat, not for null.
        /// </summary>
        public Task<NotifiableDChatInfo> LoadChatAsync(Guid chatId, int personId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var command = new ChatInfoSelector(connection);
                using var unreadMessagesCountSelector = new UnreadMessagesCountSelector(connection);
                using var chatRelationsSelector = new ChatRelationsSelector(connection);                
                var chatInfo = await command.SelectAsync(chatId, personId);
                // Unread counts and relations are loaded only for an existing chat, saving two
                // queries on a miss.
                if (chatInfo == null)
                {
                    return new NotifiableDChatInfo{ DChatInfo = new DChatInfo()} ;
                }
                var unreadCounts = await unreadMessagesCountSelector.SelectAsync(chatId, personId);
                // Item1 is the unread message count and Item2 the unread mention count.
                chatInfo.DChatInfo.UnreadMessagesNumber = unreadCounts.Item1;
                chatInfo.DChatInfo.UnreadMentionsNumber = unreadCounts.Item2;
                chatInfo.DChatInfo.Relations = await chatRelationsSelector.SelectAsync(chatId);
                return chatInfo;
            });
        }

        /// <summary>
        /// Same contract as LoadChatAsync: returns a new, empty DChatInfo when no personal chat
        /// exists between the two persons.
        /// </summary>
        public Task<DChatInfo> LoadPersonalChatAsync(int personId, int currentPersonId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var personalChatInfoSelector = new PersonalChatInfoSelector(connection);
                using var unreadMessagesCountSelector = new UnreadMessagesCountSelector(connection);
                using var chatRelationsSelector = new ChatRelationsSelector(connection);                
                var chatInfo = await personalChatInfoSelector.SelectAsync(personId, currentPersonId);
                if (chatInfo == null)
                {
                    return new DChatInfo();
                }
                // The chat id is known only after the personal chat lookup, so this query has to
                // run after it.
                var unreadCounts = await unreadMessagesCountSelector.SelectAsync(chatInfo.Chat.Id, currentPersonId);
                chatInfo.UnreadMessagesNumber = unreadCounts.Item1;
                chatInfo.UnreadMentionsNumber = unreadCounts.Item2; 
                chatInfo.Relations = await chatRelationsSelector.SelectAsync(chatInfo.Chat.Id);
                return chatInfo;
            });
        }

        public Task<int> GetMessagesCountAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, 
            MessageType? type = null)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var messageCountSelector = new MessagesCountSelector(connection);
                return await messageCountSelector.SelectAsync(chatId, dateFromUtc, dateToUtc, personId , type);
            });
        }


        public Task<List<DMessage>> GetTextMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new MessagesTextRangeSelector(connection);
                return await selector.SelectAsync(dateFromUtc, dateToUtc, maxCount);
            });
        }

        public Task<List<DMessage>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder = true)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var messagesSelector = new MessagesSelector(connection);
                return await messagesSelector.SelectAsync(chatId, dateFromUtc, dateToUtc, maxCount, descendingOrder);
            });
        }

        /// <summary>
        /// The incoming date is relabelled as UTC without converting its value. The caller must
        /// already pass a UTC instant; a local time would shift the range by the local offset.
        /// </summary>
        public Task<List<(DMessage, DChatMember DChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var messagePersonSelector = new MessagePersonSelector(connection);
                return await messagePersonSelector.SelectAsync(personId, DateTime.SpecifyKind(fromDate, DateTimeKind.Utc));
            });
        }
        public Task<DChat> SelectChatAsync(Guid id)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var chatSelector = new ChatSelector(connection);
                return await chatSelector.SelectAsync(id);
            });
        }
        
        public Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc, bool withDeleted = false, bool withViewers = false)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new ChatMembersSelector(connection);
                return await selector.SelectAsync(chatId, fromDateUtc, withDeleted, withViewers);
            });
        }

        /// <summary>
        /// Unlike the overload above, this one takes no date or deleted/viewer filters and returns
        /// only the members' person ids.
        /// </summary>
        public Task<List<int>> GetChatMembersAsync(Guid chatId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new ChatAllMembersSelector(connection);
                return await selector.SelectAsync(chatId);
            });
        }

        /// <summary>
        /// Opens its own connection, unlike the overload that takes a connection.
        /// </summary>
        public Task<List<DMessage>> GetRelatedMessagesAsync(Guid messageId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new RelatedMessagesSelector(connection);
                return await selector.SelectAsync(messageId);
            });
        }

        public Task<DChatMember> GetChatMemberAsync(Guid chatId, int personId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new ChatMemberSelector(connection);

                return await selector.SelectAsync(chatId, personId);
            });
        }

        public Task<DMessage> GetLastUnreadMessageAsync(Guid chatId, int personId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new LastUnreadMessageSelector(connection);
                return await selector.SelectAsync(chatId, personId);
            });
        }

        public Task<DMessage> GetChatCreationMessageAsync(Guid chatId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new ChatCreationMessageSelector(connection);
                return await selector.SelectAsync(chatId);
            });
        }

        public Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize,
            bool descendingOrder)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new MessagesWithAttachmentsSelector(connection);
                return await selector.SelectAsync(chatId, fromServerDateUtc, toServerDateUtc, pageSize, descendingOrder);
            });
        }

        /// <summary>
        /// Unlike LoadChatsAsync, this attaches relations only, not the related messages of the
        /// last message.
        /// </summary>
        public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var relatedChatsSelector = new RelatedChatsSelector(connection);
                using var chatRelationsSelector = new ChatRelationsSelector(connection); 

                var chats = await relatedChatsSelector.SelectAsync(personId, objectId, type);

                foreach (var chat in chats)
                {
                    var chatInfo = chat.DChatInfo;
                    chatInfo.Relations = await chatRelationsSelector.SelectAsync(chat.DChatInfo.Chat.Id);
                }
                return chats;
            });
        }
        
        public Task<bool> CheckIfUserInChatAsync(int personId, Guid chatId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new UserInChatChecker(connection);
                return await selector.CheckAsync(personId, chatId);
            });
        }

        public Task<DMessage> LoadMessageAsync(Guid messageId)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new MessageSelector(connection);
                return await selector.SelectAsync(messageId);
            });
        }

        public Task<Guid> SelectThirdPartyMessageAsync(string thirdPartyInfo)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new ThirdPartySelector(connection);
                return await selector.SelectAsync(thirdPartyInfo);
            });
        }

        public Task<DPersonChat> SelectChatAsync(Guid chatId, int personId)
        {
           return this.UseConnectionAsync(async connection =>
           {
               using var selector = new PersonChatSelector(connection);
               return await selector.SelectAsync(chatId, personId);
           });
        }

        /// <summary>
        /// Paging uses limit and offset. The token goes only to the selector, so opening the
        /// connection cannot be cancelled.
        /// </summary>
        public Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset, CancellationToken ct)
        {
           return this.UseConnectionAsync(async connection =>
           {
               using var selector = new AllTextMessagesWithoutRelatedSelector(connection);
               return await selector.SelectAsync(limit, offset, ct);
           });
        }
        
        public Task<List<DMessage>> GetMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new MessagesAllRangeSelector(connection);
                return await selector.SelectAsync(dateFromUtc, dateToUtc, maxCount);
            });
        }
        public Task<long> GetAllMessagesCountAsync()
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var messageCountSelector = new AllTextMessagesCountSelector(connection);
                return await messageCountSelector.SelectAsync();
            });
        }
        /// <summary>
        /// Virtual so that subclasses can release their own resources. The data source is injected
        /// and is not disposed here.
        /// </summary>
        public virtual void Dispose()
        { }

    }
}
