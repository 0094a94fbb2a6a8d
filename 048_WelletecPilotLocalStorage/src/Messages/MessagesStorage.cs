/*
 * Keeps a local cache of chats, messages, chat members, relations and unsent messages in one
 * SQLite connection. Message, member and unsent-message work goes to small selector, inserter and
 * updater objects built per call. Chats are stored as serialized info bytes, with unread counters
 * in their own columns that override the serialized ones on read. Every call takes one shared
 * lock, so only one command runs on the connection at a time. Callers may start a transaction
 * first to group several calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.LocalStorage.Messages
{
    /// <summary>
    /// The client's cache of chats and messages in the messages SQLite file that
    /// MessagesDatabaseConnector opens and upgrades: messages, chat members, chat relations and
    /// unsent messages through the folder's queries, chats as their info's protobuf bytes with the
    /// unread counters beside them. One connection serves every call, so calls are serialized by a
    /// lock; the messages provider wraps its calls in BeginTransaction.
    /// </summary>
    internal class MessagesStorage : IMessageStorage, IIndexingMessageStorageReader, IDatabaseTransaction
    {
        /// <summary>
        /// Only Dispose writes to this logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MessagesStorage));

        /// <summary>
        /// The aliases let MessagesSelector.GetMessage read rows from any query built here. The
        /// trailing space keeps the concatenated "from" clause separate.
        /// </summary>
        private const string MessageColumns =
            "messages.id as message_id, messages.data as message_data, messages.creator_id as message_creator_id, " +
            "messages.date_time_server_utc as message_server_time, messages.date_time_local_utc as message_local_time, " +
            "messages.chat_id as message_chat_id, messages.related_message_id as message_related_id, messages.type as message_type ";

        /// <summary>
        /// The trailing space matters because every query appends "from" directly after these
        /// columns.
        /// </summary>
        private const string ChatColumns = "chats.data as chat_data, chats.unread_count as chat_unread, chats.unread_mentions as chat_mentions ";

        // The one row of database_variables.
        private static readonly Guid VariablesId = Guid.Empty;

        /// <summary>
        /// Every public member takes this lock, directly or through Execute, SelectChats or
        /// SelectMessages. The connection is never used by two calls at once.
        /// </summary>
        private readonly object _lock = new object();
        private readonly SQLiteConnection _connection;

        public MessagesStorage(SQLiteConnection connection)
        {
            // A null connection fails here rather than at the first query.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// The lock covers only starting the transaction. The caller owns the returned transaction
        /// and must commit or dispose it.
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            lock (_lock)
                return _connection.BeginTransaction();
        }

        public void AddMessage(DMessage message)
        {
            lock (_lock)
            using (var inserter = new MessageInserter(_connection))
                inserter.Insert(message);
        }

        public void UpdateMessage(DMessage message)
        {
            lock (_lock)
            using (var updater = new MessageUpdater(_connection))
                updater.Update(message);
        }

        public INMessage SelectMessage(Guid messageId)
        {
            lock (_lock)
            using (var selector = new MessageSelector(_connection))
                return selector.Select(messageId);
        }

        public IEnumerable<INMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder = true)
        {
            lock (_lock)
            using (var selector = new MessagesSelector(_connection))
                return selector.Select(chatId, dateFromUtc, dateToUtc, maxNumber, descendingOrder);
        }

        public IEnumerable<DMessage> LoadUnsentMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            lock (_lock)
            using (var selector = new LocalMessagesSelector(_connection))
                return selector.Select(chatId, dateFromUtc, dateToUtc, maxNumber);
        }

        public IEnumerable<INChatInfo> LoadChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
        {
            // The cache holds the chats of its own person only, so personId selects nothing more.
            return SelectChats("select " + ChatColumns + "from [chats] " +
                               "where ifnull([last_message_date_server_utc], 0) >= @dateFrom and ifnull([last_message_date_server_utc], 0) <= @dateTo " +
                               "and (@skipObjectRelated = 0 or [type] <> @objectRelated) " +
                               "order by [last_message_date_server_utc] desc limit @limit",
                DateParameter("@dateFrom", fromDateTimeServer), DateParameter("@dateTo", toDateTimeServer),
                new SQLiteParameter("@skipObjectRelated", DbType.Boolean) { Value = skipObjectRelated },
                new SQLiteParameter("@objectRelated", DbType.Int32) { Value = (int)ChatKind.ObjectRelated },
                new SQLiteParameter("@limit", DbType.Int32) { Value = topN });
        }

        public INChatInfo LoadChat(Guid chatId)
        {
            // An unknown id gives an empty list, so FirstOrDefault returns null.
            return SelectChats("select " + ChatColumns + "from [chats] where [id] = @chatId", GuidParameter("@chatId", chatId)).FirstOrDefault();
        }

        /// <summary>
        /// The first two exists clauses require both people, and the not exists clause rejects any
        /// third member. With personId equal to currentPersonId, only chats whose sole member is
        /// that person match.
        /// </summary>
        public INChatInfo LoadPersonalChat(int personId, int currentPersonId)
        {
            // The personal chat whose members are these two people (one person when writing to
            // oneself).
            return SelectChats("select " + ChatColumns + "from [chats] where [type] = @personal " +
                               "and exists (select 1 from [chat_members] m where m.[chat_id] = chats.[id] and m.[person_id] = @personId) " +
                               "and exists (select 1 from [chat_members] m where m.[chat_id] = chats.[id] and m.[person_id] = @currentPersonId) " +
                               "and not exists (select 1 from [chat_members] m where m.[chat_id] = chats.[id] and m.[person_id] <> @personId and m.[person_id] <> @currentPersonId) " +
                               "limit 1",
                new SQLiteParameter("@personal", DbType.Int32) { Value = (int)ChatKind.Personal },
                new SQLiteParameter("@personId", DbType.Int32) { Value = personId },
                new SQLiteParameter("@currentPersonId", DbType.Int32) { Value = currentPersonId }).FirstOrDefault();
        }

        public IEnumerable<INChatInfo> SearchChats(int personId, IReadOnlyCollection<string> titleWords, IReadOnlyCollection<int> personIds, bool skipObjectRelated)
        {
            // A chat is found when its name holds every word (case ignored) and every person named
            // is a member of it.
            var chats = LoadChats(personId, DateTime.MinValue, DateTime.MaxValue, int.MaxValue, skipObjectRelated);
            var result = new List<INChatInfo>();
            foreach (var chat in chats)
            {
                // A chat without a name is treated as empty, so it fails any non-empty word but
                // passes when no words are given.
                var name = chat.Chat.Name ?? string.Empty;
                // A null or empty word list accepts every name. For example, the words "rig" and
                // "rep" both match the name "Rig Report".
                if (titleWords != null && titleWords.Any(w => name.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) < 0))
                    continue;
                if (personIds != null && personIds.Count > 0)
                {
                    // Members are read with the default withDeleted of false, so a deleted member
                    // does not satisfy a person filter. This runs one member query per chat that
                    // passed the title test.
                    var members = GetChatMembers(chat.Chat.Id, DateTime.MinValue).Select(m => m.PersonId).ToList();
                    if (personIds.Any(p => !members.Contains(p)))
                        continue;
                }
                result.Add(chat);
            }
            return result;
        }

        public void IncrementUnreadCountAndUpdate(DMessage message, bool isMention)
        {
            // The counter columns change inside SQL, so the serialized chat data is not rewritten.
            // SelectChats later copies these columns over the deserialized values.
            ChangeUnreadCount(message, "[unread_count] = [unread_count] + 1, [unread_mentions] = [unread_mentions] + @mention", isMention);
        }

        public void DecrementUnreadCountAndUpdate(DMessage message, bool isMention)
        {
            // max clamps at zero, so decrementing an unread count of 0 leaves 0 rather than -1.
            // @mention is 1 or 0, so mentions drop by one only for a mention.
            ChangeUnreadCount(message, "[unread_count] = max([unread_count] - 1, 0), [unread_mentions] = max([unread_mentions] - @mention, 0)", isMention);
        }

        public void DropUnreadCountAndUpdate(DMessage message)
        {
            // isMention is passed as false only because the assignments ignore @mention.
            ChangeUnreadCount(message, "[unread_count] = 0, [unread_mentions] = 0", false);
        }

        public void UpdateChatInfo(INChatInfo info, bool withUnreadCount = false)
        {
            var dto = info.Dto;
            byte[] data;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, dto);
                data = stream.ToArray();
            }
            // The stored sort date is the last message's server date. Without a last message it
            // falls back to the creation date, and a default creation date gives null, which
            // LoadChats reads as 0.
            DateTime? lastDate = dto.LastMessage?.ServerDate ?? (dto.Chat.CreationDateUtc == default ? null : dto.Chat.CreationDateUtc);

            // A chat already cached keeps its own unread counters unless the info brings the
            // server's.
            var text = withUnreadCount
                ? "insert or replace into [chats] (id, data, name, type, last_message_date_server_utc, unread_count, unread_mentions) " +
                  "values (@id, @data, @name, @type, @lastDate, @unread, @mentions)"
                : "insert into [chats] (id, data, name, type, last_message_date_server_utc, unread_count, unread_mentions) " +
                  "values (@id, @data, @name, @type, @lastDate, @unread, @mentions) " +
                  "on conflict(id) do update set data = excluded.data, name = excluded.name, type = excluded.type, " +
                  "last_message_date_server_utc = excluded.last_message_date_server_utc";
            Execute(text,
                GuidParameter("@id", dto.Chat.Id),
                new SQLiteParameter("@data", DbType.Binary) { Value = data },
                new SQLiteParameter("@name", DbType.String) { Value = dto.Chat.Name },
                new SQLiteParameter("@type", DbType.Int32) { Value = (int)dto.Chat.Type },
                new SQLiteParameter("@lastDate", DbType.DateTime) { Value = lastDate },
                new SQLiteParameter("@unread", DbType.Int32) { Value = dto.UnreadMessagesNumber },
                new SQLiteParameter("@mentions", DbType.Int32) { Value = dto.UnreadMentionsNumber });
        }

        public void UpdateChatMember(DChatMember chatMember)
        {
            lock (_lock)
            using (var updater = new ChatMemberUpdater(_connection))
                updater.Update(chatMember);
        }

        public List<DChatMember> GetChatMembers(Guid chatId, DateTime fromDateUtc, bool withDeleted = false)
        {
            lock (_lock)
            using (var selector = new ChatMembersSelector(_connection))
                return selector.Select(chatId, fromDateUtc, withDeleted);
        }

        public IEnumerable<INMessage> LoadAllUnsentMessages()
        {
            // ToList reads every row while the selector is alive and the lock is held, so the
            // caller gets a finished list.
            lock (_lock)
            using (var selector = new UnsentMessagesSelector(_connection))
                return selector.Select().ToList();
        }

        public void AddUnsentMessage(INMessage message)
        {
            lock (_lock)
            using (var inserter = new UnsentMessagesInserter(_connection))
                inserter.Insert(message);
        }

        public void DeleteMessageFromUnsent(Guid messageId)
        {
            // Deleting an id that is not present changes nothing and raises no error.
            Execute("delete from [unsent_messages] where [id] = @id", GuidParameter("@id", messageId));
        }

        public void MarkAsRejected(INMessage message)
        {
            // The message stays in unsent_messages, now marked rejected rather than removed.
            Execute("update [unsent_messages] set [is_rejected] = 1 where [id] = @id", GuidParameter("@id", message.Id));
        }

        public IEnumerable<DMessage> LoadRelatedMessages(Guid messageId, MessageType? type = null)
        {
            lock (_lock)
            using (var selector = new RelatedMessagesSelectorMessagesSelector(_connection))
                return selector.Select(messageId, type);
        }

        List<DMessage> IIndexingMessageStorageReader.LoadRelatedMessages(Guid messageId, MessageType? type)
        {
            // The explicit interface implementation returns the same rows as a List, as the
            // indexing reader's signature requires.
            return LoadRelatedMessages(messageId, type).ToList();
        }

        public void UpdateChatRelation(DChatRelation relation, Guid chatId)
        {
            // "replace into" deletes any row that clashes on a unique or primary key of relations
            // before inserting. Calling it again for the same relation overwrites that row instead
            // of adding a duplicate.
            Execute("replace into [relations] (object_id, chat_id, type, message_id, is_deleted) values (@objectId, @chatId, @type, @messageId, @isDeleted)",
                GuidParameter("@objectId", relation.ObjectId),
                GuidParameter("@chatId", chatId),
                new SQLiteParameter("@type", DbType.Int32) { Value = (int)relation.Type },
                new SQLiteParameter("@messageId", DbType.Guid) { Value = relation.MessageId },
                new SQLiteParameter("@isDeleted", DbType.Boolean) { Value = relation.IsDeleted });
        }

        /// <summary>
        /// personId is not used in the query. Relations marked deleted are skipped.
        /// </summary>
        public IEnumerable<INChatInfo> LoadRelatedChats(Guid objectId, ChatRelationType type, int personId)
        {
            return SelectChats("select " + ChatColumns + "from [chats] join [relations] r on r.[chat_id] = chats.[id] " +
                               "where r.[object_id] = @objectId and r.[type] = @type and r.[is_deleted] = 0",
                GuidParameter("@objectId", objectId),
                new SQLiteParameter("@type", DbType.Int32) { Value = (int)type });
        }

        public DMessage LoadFirstUnreadMessage(Guid chatId, int personId)
        {
            // The unread messages are the chat's newest text messages of other people, as many as
            // its unread counter says; the first of them is the oldest of those.
            var chat = LoadChat(chatId);
            if (chat == null || chat.UnreadMessagesNumber <= 0)
                return null;
            // The offset is the unread count minus one, taken from newest to oldest. With 3
            // unread, offset 2 returns the third newest message, which is the oldest unread one.
            return SelectMessages("select " + MessageColumns + "from [messages] where [chat_id] = @chatId and [type] = @text " +
                                  "and [creator_id] <> @personId and [date_time_server_utc] is not null " +
                                  "order by [date_time_server_utc] desc limit 1 offset @offset",
                GuidParameter("@chatId", chatId),
                new SQLiteParameter("@text", DbType.Int32) { Value = (int)MessageType.TextMessage },
                new SQLiteParameter("@personId", DbType.Int32) { Value = personId },
                new SQLiteParameter("@offset", DbType.Int32) { Value = chat.UnreadMessagesNumber - 1 }).FirstOrDefault();
        }

        public List<DMessage> LoadMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize, bool descendingOrder = true)
        {
            // Both date bounds are exclusive. The sort direction is concatenated into the text
            // because SQL parameters cannot supply keywords.
            return SelectMessages("select " + MessageColumns + "from [messages] where [chat_id] = @chatId " +
                                  "and [date_time_server_utc] > @dateFrom and [date_time_server_utc] < @dateTo " +
                                  "and exists (select 1 from [relations] r where r.[message_id] = messages.[id] and r.[type] = @attach and r.[is_deleted] = 0) " +
                                  "order by [date_time_server_utc] " + (descendingOrder ? "desc" : "asc") + " limit @limit",
                GuidParameter("@chatId", chatId), DateParameter("@dateFrom", fromServerDateUtc), DateParameter("@dateTo", toServerDateUtc),
                new SQLiteParameter("@attach", DbType.Int32) { Value = (int)ChatRelationType.Attach },
                new SQLiteParameter("@limit", DbType.Int32) { Value = pageSize });
        }

        public bool CheckIsMember(Guid chatId, int personId)
        {
            lock (_lock)
            using (var command = new SQLiteCommand("select count(1) from [chat_members] where [chat_id] = @chatId and [person_id] = @personId and [is_deleted] = 0", _connection))
            {
                command.Parameters.Add(GuidParameter("@chatId", chatId));
                command.Parameters.Add(new SQLiteParameter("@personId", DbType.Int32) { Value = personId });
                // ExecuteScalar returns an object, so the count is converted before comparing.
                // Deleted memberships are not counted.
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        public DateTime GetLastMessageDate()
        {
            lock (_lock)
            using (var command = new SQLiteCommand("select [last_message_date] from [database_variables] where [id] = @id", _connection))
            {
                command.Parameters.Add(GuidParameter("@id", VariablesId));
                var value = command.ExecuteScalar();
                // A missing row, a null value or anything that is not a DateTime gives
                // DateTime.MinValue. The first real date then always counts as newer.
                return value is DateTime date ? date : DateTime.MinValue;
            }
        }

        public void SetLastMessageDate(DateTime messageServerDate)
        {
            // Messages may come out of order: the date only moves forward.
            if (messageServerDate <= GetLastMessageDate())
                return;
            // "replace into" rewrites the single row keyed by VariablesId, or creates it the first
            // time.
            Execute("replace into [database_variables] (id, last_message_date) values (@id, @date)",
                GuidParameter("@id", VariablesId), DateParameter("@date", messageServerDate));
        }

        public List<DMessage> GetAllTextMessages(long limit, long offset)
        {
            // Ordering by local time gives a fixed sequence for paging with limit and offset.
            // GetAllTextMessagesCount gives the total for that paging.
            return SelectMessages("select " + MessageColumns + "from [messages] where [type] = @text order by [date_time_local_utc] limit @limit offset @offset",
                new SQLiteParameter("@text", DbType.Int32) { Value = (int)MessageType.TextMessage },
                new SQLiteParameter("@limit", DbType.Int64) { Value = limit },
                new SQLiteParameter("@offset", DbType.Int64) { Value = offset });
        }

        public long GetAllTextMessagesCount()
        {
            lock (_lock)
            using (var command = new SQLiteCommand("select count(1) from [messages] where [type] = @text", _connection))
            {
                command.Parameters.Add(new SQLiteParameter("@text", DbType.Int32) { Value = (int)MessageType.TextMessage });
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public void Dispose()
        {
            // The connection is disposed under the lock, so no call in progress is still using it.
            // Any later call on this storage fails against the disposed connection.
            lock (_lock)
                _connection.Dispose();
            Logger.Info("Messages storage closed");
        }

        private void ChangeUnreadCount(DMessage message, string assignments, bool isMention)
        {
            // The message update and the counter change run under one lock, so no other call on
            // this storage runs between them. They become atomic only inside a caller's
            // transaction.
            lock (_lock)
            {
                using (var updater = new MessageUpdater(_connection))
                    updater.Update(message);
                // The assignments string is concatenated into the SQL and comes only from the
                // three methods above. The chat is matched by the message's ChatId, and a chat not
                // in the cache updates no row.
                using (var command = new SQLiteCommand("update [chats] set " + assignments + " where [id] = @chatId", _connection))
                {
                    command.Parameters.Add(GuidParameter("@chatId", message.ChatId));
                    // @mention is always bound, even when the assignments do not refer to it.
                    command.Parameters.Add(new SQLiteParameter("@mention", DbType.Int32) { Value = isMention ? 1 : 0 });
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// This runs one statement with no result under the lock, and disposes the command
        /// afterwards.
        /// </summary>
        private void Execute(string text, params SQLiteParameter[] parameters)
        {
            lock (_lock)
            using (var command = new SQLiteCommand(text, _connection))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        private List<INChatInfo> SelectChats(string text, params SQLiteParameter[] parameters)
        {
            var result = new List<INChatInfo>();
            lock (_lock)
            using (var command = new SQLiteCommand(text, _connection))
            {
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                {
                    // Each row's serialized info is deserialized into a new DChatInfo. The
                    // counters are then overwritten from their columns, because the unread methods
                    // update only those columns.
                    while (reader.Read())
                    {
                        DChatInfo info;
                        using (var stream = new MemoryStream((byte[])reader["chat_data"]))
                            info = ProtoSerializer.Deserialize<DChatInfo>(stream);
                        info.UnreadMessagesNumber = Convert.ToInt32(reader["chat_unread"]);
                        info.UnreadMentionsNumber = Convert.ToInt32(reader["chat_mentions"]);
                        result.Add(info);
                    }
                }
            }
            // The list is complete before the reader and lock are released, so callers never
            // enumerate over an open reader.
            return result;
        }

        private List<DMessage> SelectMessages(string text, params SQLiteParameter[] parameters)
        {
            var result = new List<DMessage>();
            lock (_lock)
            using (var command = new SQLiteCommand(text, _connection))
            {
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(MessagesSelector.GetMessage(reader));
                }
            }
            return result;
        }

        /// <summary>
        /// Keeping these builders in one place makes every Guid and date use the same DbType, so
        /// stored values and comparisons match.
        /// </summary>
        private static SQLiteParameter GuidParameter(string name, Guid value) => new SQLiteParameter(name, DbType.Guid) { Value = value };

        private static SQLiteParameter DateParameter(string name, DateTime value) => new SQLiteParameter(name, DbType.DateTime) { Value = value };
    }
}
