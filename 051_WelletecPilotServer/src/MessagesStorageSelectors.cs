/*
 * Prepared SQLite queries over the message store: message lists, counts, chat members and sequence
 * bounds. Each selector builds one SQLiteCommand and its parameter objects in the constructor. On
 * every call it only writes new values into those parameters, then hands the command and a reading
 * delegate to the connection pool's ExecuteCommandAsync. Because the values live on the shared
 * command, one instance serves one call at a time. Message rows are all read through
 * MessageColumns, so the column list and the row mapping stay together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Column list that MessageSelector.GetMessage reads; the id column is set on the message
    /// after it.
    /// </summary>
    internal static class MessageColumns
    {
        /// <summary>
        /// The trailing space lets callers append a clause directly: SELECT + "where ..." gives
        /// "... from [messages] where ...". Every query built from it returns these columns in this
        /// order to ReadMessagesAsync.
        /// </summary>
        public const string SELECT =
            "select messages.id, messages.data, messages.creator_id, messages.date_time_server_utc, messages.date_time_local_utc, " +
            "messages.chat_id, messages.related_message_id, messages.type from [messages] ";

        /// <summary>
        /// Reads every row of a command whose parameters are already set, so callers run it inside
        /// ExecuteCommandAsync. No rows gives an empty list, never null.
        /// </summary>
        public static async Task<List<DMessage>> ReadMessagesAsync(SQLiteCommand command)
        {
            var result = new List<DMessage>();
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var message = MessageSelector.GetMessage(reader);
                    // The id column is unboxed straight to Guid, so the provider must return it as
                    // a Guid object; any other type throws InvalidCastException.
                    message.Id = (Guid)reader["id"];
                    result.Add(message);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Unread messages and unread mentions of one person in one chat: the person's delivery rows
    /// still marked unread, and those of them that mention the person.
    /// </summary>
    internal class UnreadMessagesCountSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;

        public UnreadMessagesCountSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // An aggregate without group by always returns one row. count is 0 when nothing
            // matches, and coalesce turns the then-null sum into 0. Example: four unread rows, one
            // with is_mention = 1, gives (4, 1).
            _command = new SQLiteCommand
            {
                CommandText = "select count(1), coalesce(sum(case when is_mention = 1 then 1 else 0 end), 0) " +
                              "from [message_person] where chat_id = @chatId and person_id = @personId and mark_as_unread = 1"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// Mentions are summed over the same unread rows that are counted, so the second number
        /// never exceeds the first.
        /// </summary>
        public async Task<(int unreadMessagesCount, int unreadMentionsCount)> ExecuteAsync(Guid chatId, int personId)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // Kept as a guard, although the aggregate query always yields a row.
                    if (!await reader.ReadAsync())
                        return (0, 0);
                    // SQLite returns integers as Int64, so Convert.ToInt32 narrows both values.
                    return (Convert.ToInt32(reader.GetValue(0)), Convert.ToInt32(reader.GetValue(1)));
                }
            });
        }

        /// <summary>
        /// Releases only the command. The pool came from the caller and is not disposed here; the
        /// same holds for every selector below.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Messages of a chat with a server time in (dateFrom, dateTo]; a person id or a type, when
    /// given, narrows them to that creator or that type.
    /// </summary>
    internal class MessagesCountSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramType;

        public MessagesCountSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The lower time bound is exclusive and the upper inclusive, so adjacent windows such
            // as (t0, t1] and (t1, t2] never count a message twice. A NULL @personId or @type
            // makes its "is null" test true and switches that filter off.
            _command = new SQLiteCommand
            {
                CommandText = "select count(1) from [messages] where chat_id = @chatId and date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo " +
                              "and (@personId is null or creator_id = @personId) and (@type is null or type = @type)"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramFromDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateFrom" };
            _paramToDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateTo" };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _paramType = new SQLiteParameter(DbType.Int32) { ParameterName = "@type" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramType);
        }

        public async Task<int> ExecuteAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId, MessageType? type)
        {
            _paramChatId.Value = chatId;
            _paramFromDate.Value = dateFromUtc;
            _paramToDate.Value = dateToUtc;
            // DBNull is bound rather than null so the SQL sees NULL and the creator filter drops
            // out. A personId of 5 instead keeps only rows with creator_id 5.
            _paramPersonId.Value = personId.HasValue ? personId.Value : DBNull.Value;
            // The enum is bound as its int value, and DBNull again lifts the type filter.
            _paramType.Value = type.HasValue ? (int)type.Value : DBNull.Value;
            // count(1) always yields one value, which is narrowed from Int64.
            return await _connectionPool.ExecuteCommandAsync(_command, async () => Convert.ToInt32(await _command.ExecuteScalarAsync()));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Up to maxCount messages of a chat with a server time in (dateFrom, dateTo], newest first
    /// unless ascending order is asked for.
    /// </summary>
    internal class MessagesSelector : IDisposable
    {
        /// <summary>
        /// {0} is filled with asc or desc on each call, while the chat, dates and limit stay
        /// parameters.
        /// </summary>
        private const string COMMAND_FORMAT = MessageColumns.SELECT +
            "where chat_id = @chatId and date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo " +
            "order by date_time_server_utc {0} limit @limit";

        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramLimit;

        public MessagesSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The command text is left unset here because it depends on the order chosen for each
            // call.
            _command = new SQLiteCommand();
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramFromDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateFrom" };
            _paramToDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateTo" };
            _paramLimit = new SQLiteParameter(DbType.Int32) { ParameterName = "@limit" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        public async Task<List<DMessage>> SelectAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder)
        {
            // The order is one of two fixed words; every value goes through a parameter.
            _command.CommandText = string.Format(COMMAND_FORMAT, descendingOrder ? "desc" : "asc");
            _paramChatId.Value = chatId;
            _paramFromDate.Value = dateFromUtc;
            _paramToDate.Value = dateToUtc;
            // In SQLite a negative limit means no upper bound, and 0 returns no rows.
            _paramLimit.Value = maxCount;
            // Example: maxCount 20 with descendingOrder true gives the 20 newest messages in the
            // window; with false it gives the 20 oldest, oldest first.
            return await _connectionPool.ExecuteCommandAsync(_command, () => MessageColumns.ReadMessagesAsync(_command));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Members of a chat updated at or after fromDate; deleted members and viewers only when
    /// asked for.
    /// </summary>
    internal class ChatMembersSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramWithDeleted;
        private readonly SQLiteParameter _paramWithViewers;

        public ChatMembersSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Unlike the message selectors, this date bound is inclusive (@dateFrom <=
            // date_updated). Binding true to @deleted or @viewers makes that test true and lifts
            // its filter. Binding false keeps only rows with is_deleted = 0 or is_viewer_only = 0.
            _command = new SQLiteCommand
            {
                CommandText = "select [chat_id], [person_id], [is_admin], [is_deleted], [is_notifiable], [date_updated], [is_viewer_only] " +
                              "from [chat_members] where chat_id = @chatId and @dateFrom <= date_updated " +
                              "and (@deleted = 1 or is_deleted = 0) and (@viewers = 1 or is_viewer_only = 0)"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramFromDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateFrom" };
            _paramWithDeleted = new SQLiteParameter(DbType.Boolean) { ParameterName = "@deleted" };
            _paramWithViewers = new SQLiteParameter(DbType.Boolean) { ParameterName = "@viewers" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramWithDeleted);
            _command.Parameters.Add(_paramWithViewers);
        }

        /// <summary>
        /// Both flags only widen the result. With both false, it returns only members that are not
        /// deleted and not viewers and were updated at or after fromDateUtc.
        /// </summary>
        public async Task<List<DChatMember>> SelectAsync(Guid chatId, DateTime fromDateUtc, bool withDeleted, bool withViewers)
        {
            _paramChatId.Value = chatId;
            _paramFromDate.Value = fromDateUtc;
            _paramWithDeleted.Value = withDeleted;
            _paramWithViewers.Value = withViewers;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var result = new List<DChatMember>();
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                        result.Add(ChatMemberSelector.GetChatMember(reader));
                }
                return result;
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Person ids of a chat's members that are not deleted, viewers included.
    /// </summary>
    internal class ChatAllMembersSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;

        public ChatAllMembersSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // There is no date or viewer filter: every row of the chat not marked deleted
            // contributes its person id.
            _command = new SQLiteCommand
            {
                CommandText = "select [person_id] from [chat_members] where chat_id = @chatId and is_deleted = 0"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _command.Parameters.Add(_paramChatId);
        }

        public async Task<List<int>> ExecuteAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var result = new List<int>();
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                        result.Add(Convert.ToInt32(reader.GetValue(0)));
                }
                return result;
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Messages that point at the given message (edits, answers, reactions, read receipts), in
    /// server-time order.
    /// </summary>
    internal class RelatedMessagesSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramMessageId;

        public RelatedMessagesSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // There is no limit and the order is ascending server time, so the oldest related
            // message comes first.
            _command = new SQLiteCommand
            {
                CommandText = MessageColumns.SELECT + "where related_message_id = @messageId order by date_time_server_utc"
            };
            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task<List<DMessage>> ExecuteAsync(Guid messageId)
        {
            _paramMessageId.Value = messageId;
            return await _connectionPool.ExecuteCommandAsync(_command, () => MessageColumns.ReadMessagesAsync(_command));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// The chat-creation message of a chat, or null when the chat has none.
    /// </summary>
    internal class ChatCreationMessageSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramType;

        public ChatCreationMessageSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = MessageColumns.SELECT + "where chat_id = @chatId and type = @type limit 1"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            // The type value is fixed here once and never changes; only the chat id varies per
            // call.
            _paramType = new SQLiteParameter(DbType.Int32) { ParameterName = "@type", Value = (int)MessageType.ChatCreation };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramType);
        }

        public async Task<DMessage> ExecuteAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;
            var messages = await _connectionPool.ExecuteCommandAsync(_command, () => MessageColumns.ReadMessagesAsync(_command));
            // limit 1 leaves at most one message, and an empty list maps to null.
            return messages.Count > 0 ? messages[0] : null;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// The highest message sequence number, 0 when no message has one.
    /// </summary>
    internal class LastMessageSequenceSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public LastMessageSequenceSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // max skips rows whose sequence is NULL and returns NULL on an empty table, which
            // coalesce turns into 0.
            _command = new SQLiteCommand { CommandText = "select coalesce(max(sequence), 0) from [messages]" };
        }

        public async Task<long> ExecuteAsync()
        {
            // The maximum is taken over the whole table, across all chats.
            return await _connectionPool.ExecuteCommandAsync(_command, async () => Convert.ToInt64(await _command.ExecuteScalarAsync()));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Up to maxCount messages of the search-indexed types with a sequence in
    /// (fromExclusive, toInclusive], in sequence order.
    /// </summary>
    internal class TextMessagesBySequenceSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramFrom;
        private readonly SQLiteParameter _paramTo;
        private readonly SQLiteParameter _paramLimit;

        public TextMessagesBySequenceSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The type condition is built once by MessageTypeHelper for the column named type and
            // fixed into the text. Example: from 100, to 200 and limit 50 returns at most 50
            // messages with sequences 101 to 200, lowest first.
            _command = new SQLiteCommand
            {
                CommandText = MessageColumns.SELECT + "where sequence > @from and sequence <= @to and " +
                              MessageTypeHelper.GetTypesToLoadInSearchSqlRequest("type") +
                              " order by sequence limit @limit"
            };
            _paramFrom = new SQLiteParameter(DbType.Int64) { ParameterName = "@from" };
            _paramTo = new SQLiteParameter(DbType.Int64) { ParameterName = "@to" };
            _paramLimit = new SQLiteParameter(DbType.Int32) { ParameterName = "@limit" };
            _command.Parameters.Add(_paramFrom);
            _command.Parameters.Add(_paramTo);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// A fromExclusive equal to or greater than toInclusive gives an empty list.
        /// </summary>
        public async Task<List<DMessage>> ExecuteAsync(long fromExclusive, long toInclusive, int maxCount)
        {
            _paramFrom.Value = fromExclusive;
            _paramTo.Value = toInclusive;
            _paramLimit.Value = maxCount;
            return await _connectionPool.ExecuteCommandAsync(_command, () => MessageColumns.ReadMessagesAsync(_command));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// The highest sequence number among messages with a server time up to the given time, 0 when
    /// there is none.
    /// </summary>
    internal class MaxSequenceUpToServerDateSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramUpTo;

        public MaxSequenceUpToServerDateSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The bound is inclusive, so a message stamped exactly at upTo counts. When no message
            // is at or before that time, max is NULL and coalesce gives 0.
            _command = new SQLiteCommand
            {
                CommandText = "select coalesce(max(sequence), 0) from [messages] where date_time_server_utc <= @upTo"
            };
            _paramUpTo = new SQLiteParameter(DbType.DateTime) { ParameterName = "@upTo" };
            _command.Parameters.Add(_paramUpTo);
        }

        /// <summary>
        /// Example: messages with sequences 7 and 9 stamped before upToUtc and 12 stamped after it
        /// give 9.
        /// </summary>
        public async Task<long> ExecuteAsync(DateTime upToUtc)
        {
            _paramUpTo.Value = upToUtc;
            return await _connectionPool.ExecuteCommandAsync(_command, async () => Convert.ToInt64(await _command.ExecuteScalarAsync()));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
    /// <summary>
    /// Up to maxCount messages of any type with a server time in (dateFrom, dateTo], newest
    /// first.
    /// </summary>
    internal class MessagesAllRangeSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramLimit;

        public MessagesAllRangeSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Unlike MessagesSelector, there is no chat filter, so the window spans all chats and
            // is always ordered newest first.
            _command = new SQLiteCommand
            {
                CommandText = MessageColumns.SELECT + "where date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo " +
                              "order by date_time_server_utc desc limit @limit"
            };
            _paramFromDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateFrom" };
            _paramToDate = new SQLiteParameter(DbType.DateTime) { ParameterName = "@dateTo" };
            _paramLimit = new SQLiteParameter(DbType.Int32) { ParameterName = "@limit" };
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// maxCount caps the rows after sorting, so only the newest maxCount messages in the window
        /// come back.
        /// </summary>
        public async Task<List<DMessage>> ExecuteAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            _paramFromDate.Value = dateFromUtc;
            _paramToDate.Value = dateToUtc;
            _paramLimit.Value = maxCount;
            return await _connectionPool.ExecuteCommandAsync(_command, () => MessageColumns.ReadMessagesAsync(_command));
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
