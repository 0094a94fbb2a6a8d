/*
 * Keeps per-person message state in the message_person table and maps third-party identifiers to
 * message ids. Each class wraps one or two prepared SQLite commands whose parameters are fields: a
 * call writes the values, then executes, so an instance handles one call at a time. The updaters
 * and ThirdPartyInserter are bound to the SQLiteConnection given at construction.
 * MessagePersonSelector and ThirdPartySelector build connectionless commands and run them through
 * the connection pool with a reading delegate. A message_person row ties a message to a person
 * with unread, mention, date and sent values; the status classes set isSent on it or delete it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Writes the message_person row for one message and person with its unread flag, date and
    /// mention flag.
    /// </summary>
    internal class MessagePersonUpdater : IDisposable
    {
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramPersonId;
        readonly SQLiteParameter _paramMessageId;
        readonly SQLiteParameter _paramChatId;
        readonly SQLiteParameter _paramMarkAsUnread;
        readonly SQLiteParameter _paramDate;
        readonly SQLiteParameter _paramIsMention;


        public MessagePersonUpdater(SQLiteConnection connection)
        {
            // With REPLACE, if the new row breaks a uniqueness constraint, SQLite deletes the
            // conflicting row and inserts this one. Columns not listed, such as isSent, then get
            // their default values instead of keeping the old ones.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [message_person] (message_id, person_id, chat_id, mark_as_unread, date, is_mention) VALUES (@messageId, @personId, @chatId, @markAsUnread, @date, @isMention)"
            };

            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramMarkAsUnread = new SQLiteParameter(DbType.Boolean) { ParameterName = "@markAsUnread" };
            _paramDate = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@date"
            };
            _paramIsMention = new SQLiteParameter(DbType.Boolean) { ParameterName = "@isMention" };

            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramMarkAsUnread);
            _command.Parameters.Add(_paramDate);
            _command.Parameters.Add(_paramIsMention);
        }



        /// <summary>
        /// All six values are overwritten on every call, so nothing carries over from the previous
        /// message. The date written here is what MessageAllIsSentStatusUpdater and
        /// MessagePersonSelector compare against their cutoffs.
        /// </summary>
        public async Task UpdateAsync(int personId, Guid messageId, Guid chatId, bool markAsUnread, DateTime dateTime, bool isMention)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            _paramChatId.Value = chatId;
            _paramMarkAsUnread.Value = markAsUnread;
            _paramDate.Value = dateTime;
            _paramIsMention.Value = isMention;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Moves the mention flags of one message so that exactly the given persons are flagged.
    /// </summary>
    internal class MessagePersonMentionUpdater : IDisposable
    {
        readonly SQLiteCommand _resetCommand;
        readonly SQLiteCommand _setCommand;
        readonly SQLiteParameter _paramResetMessageId;
        readonly SQLiteParameter _paramMessageId;
        readonly SQLiteParameter _paramPersonId;

        public MessagePersonMentionUpdater(SQLiteConnection connection)
        {
            // The reset statement clears is_mention on every person row of the message. The set
            // statement flags one person and runs once per mentioned id.
            _resetCommand = new SQLiteCommand(connection)
            {
                CommandText = "UPDATE [message_person] SET [is_mention] = 0 WHERE [message_id] = @messageId"
            };

            _setCommand = new SQLiteCommand(connection)
            {
                CommandText = "UPDATE [message_person] SET [is_mention] = 1 WHERE [message_id] = @messageId AND [person_id] = @personId"
            };

            // Each of the two commands gets its own parameter object for @messageId, so the reset
            // and set commands are bound independently.
            _paramResetMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };
            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };

            _resetCommand.Parameters.Add(_paramResetMessageId);
            _setCommand.Parameters.Add(_paramMessageId);
            _setCommand.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// The reset must run before the loop, or persons dropped from the mention list would keep
        /// is_mention = 1. Example: rows exist for persons 1, 2 and 3, with 1 and 2 mentioned, and
        /// the call passes {3}. The reset sets all three to 0, then the loop sets only 3. An empty
        /// collection just clears all flags. Ids with no message_person row for this message match
        /// nothing and are skipped, because UPDATE inserts no rows.
        /// </summary>
        public async Task ExecuteAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
        {
            _paramResetMessageId.Value = messageId;
            await _resetCommand.ExecuteNonQueryAsync();

            // Bound once outside the loop; only the person id changes per iteration.
            _paramMessageId.Value = messageId;

            foreach (var personId in mentionedPersonIds)
            {
                _paramPersonId.Value = personId;
                await _setCommand.ExecuteNonQueryAsync();
            }
        }

        public void Dispose()
        {
            _resetCommand.Dispose();
            _setCommand.Dispose();
        }
    }


    /// <summary>
    /// Flags one person's row for one message as sent.
    /// </summary>
    internal class MessageIsSentStatusUpdater : IDisposable
    {
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramPersonId;
        readonly SQLiteParameter _paramMessageId;

        public MessageIsSentStatusUpdater(SQLiteConnection connection)
        {
            // If no row exists for the pair, the update changes nothing and raises no error.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "update [message_person] set isSent = 1 where [message_id] = @messageId and [person_id] = @personId"
            };

            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };

            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task ExecuteAsync(int personId, Guid messageId)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Settles, in bulk, every message_person row a person has before a cutoff date.
    /// </summary>
    internal class MessageAllIsSentStatusUpdater : IDisposable
    {
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramPersonId;
        readonly SQLiteParameter _paramDateTo;

        public MessageAllIsSentStatusUpdater(SQLiteConnection connection)
        {
            // Two statements run in order. First, rows older than @dateTo that are not marked
            // unread are deleted. Then the surviving older rows, which are those marked unread and
            // not yet sent, get isSent = 1. Example with cutoff 12:00: an 11:00 row with
            // mark_as_unread 0 is deleted. An 11:00 row with mark_as_unread 1 is kept and flagged
            // sent. A row at exactly 12:00 is untouched, because both comparisons are strict.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "delete from [message_person] where [person_id] = @personId and [date] < @dateTo and [mark_as_unread] = 0; update [message_person] set isSent = 1 where [person_id] = @personId and [date] < @dateTo and isSent = 0;"
            };

            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _command.Parameters.Add(_paramPersonId);
            _paramDateTo = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };
            _command.Parameters.Add(_paramDateTo);
        }

        public async Task ExecuteAsync(int personId, DateTime dateTimeTo)
        {
            _paramDateTo.Value = dateTimeTo;
            _paramPersonId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Marking a message read deletes the person's message_person row instead of setting a flag.
    /// LastUnreadMessageSelector and MessagePersonSelector join on that table, so the message drops
    /// out of both for that person.
    /// </summary>
    internal class MessageIsReadStatusUpdater : IDisposable
    {
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramPersonId;
        readonly SQLiteParameter _paramMessageId;

        public MessageIsReadStatusUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "delete from [message_person] where [message_id] = @messageId and [person_id] = @personId"
            };

            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };

            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task ExecuteAsync(int personId, Guid messageId)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Collects, for one person, every message with isSent = 0 dated after a given date, each
    /// paired with that person's membership in the message's chat.
    /// </summary>
    internal class MessagePersonSelector : IDisposable
    {
        readonly IConnectionPool _connectionPool;
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramPersonId;
        readonly SQLiteParameter _paramDateFrom;

        public MessagePersonSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The chat_members join is restricted to the same person, so each message pairs with
            // that person's own membership. Membership columns get the chat_mem_ prefix to stay
            // apart from the messages.* columns. Memberships are not filtered on is_deleted here.
            // The date test is strict, so a row dated exactly @dateFrom is not returned.
            _command = new SQLiteCommand()
            {
                CommandText =
                "select messages.*, " +
                "chat_members.chat_id AS chat_mem_chat_id, chat_members.person_id AS chat_mem_person_id, chat_members.is_admin AS chat_mem_is_admin, chat_members.is_deleted AS chat_mem_is_deleted, chat_members.is_notifiable AS chat_mem_is_notifiable, chat_members.date_updated AS chat_mem_date_updated, chat_members.is_viewer_only AS chat_mem_is_viewer_only " +
                "from messages " +
                "inner join chat_members on " +
                "     chat_members.[chat_id] = messages.chat_id " +
                "inner join " +
                "     message_person on " +
                "     messages.[id] = message_person.message_id " +
                "where message_person.[person_id] = @personId " +
                "and message_person.[date] > @dateFrom " +
                "and message_person.[isSent] = 0 " +
                "and chat_members.[person_id] = @personId "
            };

            _paramPersonId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };
            _command.Parameters.Add(_paramPersonId);
            _paramDateFrom = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };
            _command.Parameters.Add(_paramDateFrom);

        }

        /// <summary>
        /// Rows come back in no specified order, since the query has no ORDER BY; an empty list
        /// means nothing is pending.
        /// </summary>
        public async Task<List<(DMessage, DChatMember)>> ExecuteAsync(int personId, DateTime fromDate)
        {
            _paramPersonId.Value = personId;
            _paramDateFrom.Value = fromDate;
            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    var list = new List<(DMessage, DChatMember)>();
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            // GetMessage maps the messages.* columns, and Id is then assigned from
                            // the id column.
                            var message = MessageSelector.GetMessage(reader);
                            message.Id = (Guid)reader["id"];
                            // Built by hand rather than through ChatMemberSelector.GetChatMember,
                            // because the membership columns carry aliased names in this query.
                            var chatMember = new DChatMember
                            {
                                ChatId = (Guid)reader["chat_mem_chat_id"],
                                PersonId = Convert.ToInt32(reader["chat_mem_person_id"]),
                                IsAdmin = (bool)reader["chat_mem_is_admin"],
                                IsDeleted = (bool)reader["chat_mem_is_deleted"],
                                IsNotifiable = (bool)reader["chat_mem_is_notifiable"],
                                DateUpdatedUtc = (DateTime)reader["chat_mem_date_updated"],
                                IsViewerOnly = (bool)reader["chat_mem_is_viewer_only"],

                            };
                            list.Add((message, chatMember));
                        }
                    }
                    return list;
                }
                )
                ;

        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Resolves a third-party identifier string to the message id stored for it.
    /// </summary>
    internal class ThirdPartySelector : IDisposable
    {
        readonly IConnectionPool _connectionPool;
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramThirdPartyInfo;

        public ThirdPartySelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Connectionless command, run only through the connection pool.
            _command = new SQLiteCommand()
            {
                CommandText = "SELECT [messageId]" +
                              " FROM " +
                              " [third_party_info] WHERE [third_party_info] = @third_party_info;"
            };

            _paramThirdPartyInfo = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@third_party_info"
            };

            _command.Parameters.Add(_paramThirdPartyInfo);
        }

        public async Task<Guid> ExecuteAsync(string thirdPartyId)
        {
            _paramThirdPartyInfo.Value = thirdPartyId;
            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // Guid.Empty stands for not found, so callers test against it rather than
                        // null. If several rows matched, only the first one read is returned.
                        if (!(await reader.ReadAsync()))
                            return Guid.Empty;

                        return (Guid)reader["messageId"];
                    }
                }
                )
                ;

        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }

    /// <summary>
    /// Records the link from a third-party identifier to a message.
    /// </summary>
    internal class ThirdPartyInserter : IDisposable
    {
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramMessageId;
        readonly SQLiteParameter _paramThirdPartyInfo;

        public ThirdPartyInserter(SQLiteConnection connection)
        {
            // With REPLACE, a new row that conflicts with a stored one on a uniqueness constraint
            // replaces it instead of failing.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [third_party_info] (third_party_info, messageId) VALUES (@third_party_info, @messageId);"
            };

            _paramMessageId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@messageId"
            };
            _paramThirdPartyInfo = new SQLiteParameter()
            {
                DbType = DbType.String,
                ParameterName = "@third_party_info"
            };


            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramThirdPartyInfo);
        }

        public async Task ExecuteAsync(Guid messageId, string thirdPartyId)
        {
            _paramMessageId.Value = messageId;
            _paramThirdPartyInfo.Value = thirdPartyId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
