/*
 * Reads chats, messages, members and message sequence numbers from PostgreSQL by running
 * single-purpose selector objects over one connection per call. Each public method passes a lambda
 * to UseConnectionAsync, which takes a fresh connection from the shared data source, opens it,
 * runs the lambda and disposes the connection after the lambda's task finishes. Any selectors a
 * method creates all use that same connection and are disposed before it. Some loaders make
 * several queries, one after another: a main select followed by per-chat or per-chat-info lookups
 * for relations, unread counts or related messages. No state is kept between calls except the data
 * source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public partial class MessageStorageReaderPg:IMessageStorageReader
{
    /// <summary>
    /// Shared with subclasses and other parts of this partial class, and never disposed here, so
    /// the data source stays owned by whoever built the reader.
    /// </summary>
    protected NpgsqlDataSource _dataSource;

    public MessageStorageReaderPg(NpgsqlDataSource dataSource)
    {
        _dataSource = dataSource;
    }

    /// <summary>
    /// The `using` declaration disposes the connection only after `await action(...)` completes, so
    /// anything the lambda returns must be fully read before it ends. This is virtual, so
    /// subclasses can change how connections are obtained or wrapped.
    /// </summary>
    protected virtual async Task<T> UseConnectionAsync<T>(Func<NpgsqlConnection, Task<T>> action)
    {
        using var connection = _dataSource.CreateConnection();
        await connection.OpenAsync();

        return await action(connection);
    }

    /// <summary>
    /// Costs 1 + 2×N queries for N chats, so 10 chats mean 21 round trips, all run in sequence on
    /// one connection.
    /// </summary>
    public Task<List<NotifiableDChatInfo>> LoadChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var chatsSelector = new ChatsSelector(connection);
            using var chatRelationsSelector = new ChatRelationsSelector(connection);
            var chats = await chatsSelector.SelectAsync(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
            foreach (var chat in chats)
            {
                // Each chat gets its relations and the related messages of its last message, each
                // by its own query, awaited one at a time because they share the connection.
                chat.DChatInfo.Relations = await chatRelationsSelector.SelectAsync(chat.DChatInfo.Chat.Id);
                chat.DChatInfo.LastMessage.RelatedMessages =
                    await GetRelatedMessagesAsync(chat.DChatInfo.LastMessage.Id, connection);
            }

            return chats;
        });
    }
    
    /// <summary>
    /// Uses the caller's connection as given: it does not open or dispose it, so it only works
    /// inside another method's UseConnectionAsync lambda, as in LoadChatsAsync.
    /// </summary>
    public async Task<List<DMessage>> GetRelatedMessagesAsync(Guid messageId, NpgsqlConnection connection)
    {
        using var relatedMessagesSelector = new RelatedMessagesSelector(connection);
        return await relatedMessagesSelector.SelectAsync(messageId);
    }

    public Task<NotifiableDChatInfo> LoadChatAsync(Guid chatId, int personId)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var command = new ChatInfoSelector(connection);
            using var unreadMessagesCountSelector = new UnreadMessagesCountSelector(connection);
            using var chatRelationsSelector = new ChatRelationsSelector(connection);
            var chatInfo = await command.SelectAsync(chatId, personId);
            // When the chat is not found, a placeholder with an empty DChatInfo is returned
            // instead of null, and the unread and relation queries are skipped.
            if (chatInfo == null)
                return new NotifiableDChatInfo { DChatInfo = new DChatInfo() };
            // The unread totals come from a separate query and overwrite whatever the chat-info
            // select set in these two fields.
            var unread = await unreadMessagesCountSelector.SelectAsync(chatId, personId);
            chatInfo.DChatInfo.UnreadMessagesNumber = unread.UnreadCount;
            chatInfo.DChatInfo.UnreadMentionsNumber = unread.UnreadMentionCount;
            chatInfo.DChatInfo.Relations = await chatRelationsSelector.SelectAsync(chatId);
            
            return chatInfo;
        });
    }

    /// <summary>
    /// Looks up the personal chat between personId and currentPersonId; unread counts are taken for
    /// currentPersonId, the viewer, against the id of the chat that was found.
    /// </summary>
    public Task<DChatInfo> LoadPersonalChatAsync(int personId, int currentPersonId)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var personalChatInfoSelector = new PersonalChatInfoSelector (connection);
            using var unreadMessagesCountSelector = new UnreadMessagesCountSelector(connection);
            using var chatRelationsSelector = new ChatRelationsSelector(connection);
            var chatInfo = await personalChatInfoSelector.SelectAsync(personId, currentPersonId);
            // A missing personal chat yields an empty DChatInfo rather than null, so callers must
            // check its contents instead of comparing with null.
            if (chatInfo == null)
                return new DChatInfo();
            var unread = await unreadMessagesCountSelector.SelectAsync(chatInfo.Chat.Id, currentPersonId);
            chatInfo.UnreadMessagesNumber = unread.UnreadCount;
            chatInfo.UnreadMentionsNumber = unread.UnreadMentionCount;
            chatInfo.Relations = await chatRelationsSelector.SelectAsync(chatInfo.Chat.Id);
            return chatInfo;
        });
    }

    /// <summary>
    /// A null personId or type is passed through unchanged to the selector.
    /// </summary>
    public Task<int> GetMessagesCountAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, MessageType? type = null)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var messageCountSelector = new MessagesCountSelector(connection);
            return await messageCountSelector.SelectAsync(chatId,
                dateFromUtc,
                dateToUtc,
                personId,
                type);
        });
    }

    public Task<List<DMessage>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder = true)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var messagesSelector = new MessagesSelector(connection);
            return await messagesSelector.SelectAsync(chatId,
                dateFromUtc,
                dateToUtc,
                maxCount,
                descendingOrder);
            
        });
    }

    public Task<List<(DMessage, DChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var messagePersonSelector = new MessagePersonSelector(connection);
            // SpecifyKind only relabels the Kind, keeping the clock value: a Local or Unspecified
            // 10:00 becomes 10:00 UTC without any conversion.
            return await messagePersonSelector.SelectAsync(personId,
                DateTime.SpecifyKind(fromDate, DateTimeKind.Utc));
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

    /// <summary>
    /// This overload returns full member records filtered by date and the two flags; the
    /// one-argument overload below returns only person ids.
    /// </summary>
    public Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc, bool withDeleted = false, bool withViewers = false)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new ChatMembersSelector(connection);
            return await selector.SelectAsync(chatId, fromDateUtc, withDeleted, withViewers);
        });
    }

    public Task<List<int>> GetChatMembersAsync(Guid chatId)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new ChatAllMembersSelector(connection);
            return await selector.SelectAsync(chatId);
        });
    }

    /// <summary>
    /// Same query as the connection-taking overload above, but opens and disposes a connection of
    /// its own.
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

    public Task<DMessage?> GetLastUnreadMessageAsync(Guid chatId, int personId)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new LastUnreadMessageSelector(connection);
            return await selector.SelectAsync(chatId, personId);
        });
    }

    public Task<DMessage?> GetChatCreationMessageAsync(Guid chatId)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new ChatCreationMessageSelector(connection);
            return await selector.SelectAsync(chatId);
        });
    }

    public Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId, DateTime fromServerDateUtc,
        DateTime toServerDateUtc,
        int pageSize, bool descendingOrder)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new MessagesWithAttachmentsSelector(connection);
            return await selector.SelectAsync(chatId,
                fromServerDateUtc, toServerDateUtc,
                pageSize,
                descendingOrder);
        });
    }

    public Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var relatedChatsSelector = new RelatedChatsSelector(connection);
            using var chatRelationsSelector = new ChatRelationsSelector(connection);

            var chats = await relatedChatsSelector.SelectAsync(personId, objectId, type);
            foreach (var chat in chats)
                chat.DChatInfo.Relations = await chatRelationsSelector.SelectAsync(chat.DChatInfo.Chat.Id);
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

    public Task<DMessage?> LoadMessageAsync(Guid messageId)
    {
        return UseConnectionAsync(async connection =>
        {
            using var selector = new MessageSelector(connection);
            return await selector.SelectAsync(messageId);
        });
    }

    public Task<Guid> SelectThirdPartyMessageAsync(string thirdPartyInfo)
    {
        return UseConnectionAsync(async connection =>
        {
            using var selector = new ThirdPartySelector(connection);
            return await selector.SelectAsync(thirdPartyInfo);
        });
    }

    /// <summary>
    /// Overload of SelectChatAsync by chat and person, returning a per-person view that may be
    /// null.
    /// </summary>
    public Task<DPersonChat?> SelectChatAsync(Guid chatId, int personId)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new PersonChatSelector(connection);
            return await selector.SelectAsync(chatId, personId);
        });
    }

    public Task<long> GetLastMessageSequenceAsync()
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new LastMessageSequenceSelector(connection);
            return await selector.ExecuteAsync();
        });
    }

    /// <summary>
    /// Both bounds and maxCount are passed through unchanged; the result is exposed as a read-only
    /// list.
    /// </summary>
    public Task<IReadOnlyList<DMessage>> GetTextMessagesBySequenceAsync(long fromExclusive, long toInclusive, int maxCount)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new TextMessagesBySequenceSelector(connection);
            return await selector.ExecuteAsync(fromExclusive, toInclusive, maxCount);
        });
    }
    
    public Task<long> GetMaxSequenceUpToServerDateAsync(DateTime upToUtc)
    {
        return this.UseConnectionAsync(async connection =>
        {
            using var selector = new MaxSequenceUpToServerDateSelector(connection);
            return await selector.ExecuteAsync(upToUtc);
        });
    }

    public Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset, System.Threading.CancellationToken ct)
    {
        // T is given explicitly so the lambda's result is typed as IReadOnlyList<DMessage> and
        // matches the method's declared return type.
        return UseConnectionAsync<IReadOnlyList<DMessage>>(async connection =>
        {
            using var selector = new AllTextMessagesWithoutRelatedSelector(connection);
            // The cancellation token reaches only the selector's query; opening the connection in
            // UseConnectionAsync does not take it.
            return await selector.SelectAsync(limit, offset, ct);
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
    /// Nothing to release: every call has already disposed its own connection, and the data source
    /// is not owned here. Virtual so subclasses holding resources can clean up.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
