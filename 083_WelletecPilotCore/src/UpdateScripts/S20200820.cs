/*
 * Merges chats in a SQLite database: an old chat's members are copied into a new chat, then its
 * messages are moved to the new chat id and its member rows deleted. MembersUpdater drives the
 * copy through IMembersSelector and IChatMembersUpdater, whose SQLite versions here are
 * ChatMembersSelector and ChatMemberUpdater over chat_members. MessagesUpdater does the move and
 * the delete in one command. Each SQLite class prepares one parameterised command in its
 * constructor, reuses it on every call and disposes it in Dispose. MembersUpdater remembers which
 * people each new chat has received, so several old chats can merge into one without writing a
 * person twice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20200820
    {
        /// <summary>
        /// Not disposable; it never disposes the selector or the updater passed in.
        /// </summary>
        public class MembersUpdater
        {
            private readonly IMembersSelector _membersSelector;
            private readonly IChatMembersUpdater _membersUpdater;
            /// <summary>
            /// Person ids already written, per new chat id. It spans every UpdateAsync call on this
            /// instance, so the duplicate check covers every old chat merged through this instance.
            /// </summary>
            private readonly Dictionary<Guid, HashSet<int>> _members;

            public MembersUpdater(IMembersSelector membersSelector,
                IChatMembersUpdater membersUpdater)
            {
                _membersSelector = membersSelector;
                _membersUpdater = membersUpdater;
                _members = new Dictionary<Guid, HashSet<int>>();
            }

            /// <summary>
            /// Example: old chat A holds persons 1 and 2, and B holds 2 and 3. UpdateAsync(A, N)
            /// writes 1 and 2, then UpdateAsync(B, N) writes only 3, so person 2 keeps A's values.
            /// </summary>
            public async Task UpdateAsync(Guid oldChatId, Guid newChatId)
            {
                if (!_members.TryGetValue(newChatId, out var chatMembers))
                {
                    chatMembers = new HashSet<int>();
                    _members.Add(newChatId, chatMembers);
                }

                // The earliest possible date, with withDeleted true, asks for every member row of
                // the old chat, deleted ones included, so IsDeleted carries over.
                var membersNew = await _membersSelector.SelectAsync(oldChatId, DateTime.MinValue, true);
                foreach (var member in membersNew)
                {
                    if (!chatMembers.Contains(member.PersonId))
                    {
                        chatMembers.Add(member.PersonId);
                        // Every copied member is made an admin of the new chat whatever its old
                        // is_admin value; the other flags and the date are copied.
                        await _membersUpdater.UpdateAsync(new DChatMember { IsAdmin = true, ChatId = newChatId, PersonId = member.PersonId, IsNotifiable = member.IsNotifiable, IsDeleted = member.IsDeleted, DateUpdatedUtc = member.DateUpdatedUtc});
                    }
                }
            }
        }

        public class MessagesUpdater: IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramChatId;
            private readonly SQLiteParameter _paramOldChatId;

            /// <summary>
            /// With local true, the message_person statement is left out; the statements run in the
            /// order they are appended.
            /// </summary>
            public MessagesUpdater(SQLiteConnection connection, bool local = false)
            {
                _command = new SQLiteCommand(connection);
                _command.CommandText = "update [messages] set [chat_id] = @chatId where chat_id = @oldChatId; ";
                if (!local)
                    _command.CommandText += "update [message_person] set [chat_id] = @chatId where chat_id = @oldChatId; ";
                // Runs last. With ChatMembersSelector, copy the old chat's members via
                // MembersUpdater before calling Update, because afterwards those rows are gone.
                _command.CommandText += "delete from [chat_members] where [chat_id] = @oldChatId;";
                _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
                _paramOldChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@oldChatId" };
                _command.Parameters.Add(_paramChatId);
                _command.Parameters.Add(_paramOldChatId);
            }

            /// <summary>
            /// Takes the new id first and the old id second, the reverse of
            /// MembersUpdater.UpdateAsync; an old id with no rows changes nothing.
            /// </summary>
            public void Update(Guid chatId, Guid oldChatId)
            {
                _paramOldChatId.Value = oldChatId;
                _paramChatId.Value = chatId;
                _command.ExecuteNonQuery();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        public class ChatMembersSelector : IMembersSelector
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramChatId;
            private readonly SQLiteParameter _paramFromDate;
            private readonly SQLiteParameter _paramWithDeleted;

            public ChatMembersSelector(SQLiteConnection connection)
            {
                // A row matches when date_updated is at or after @dateFrom and, unless @deleted is
                // 1, is_deleted is 0, so withDeleted false drops members whose is_deleted is 1.
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "select [chat_id], [person_id], [is_admin], [is_deleted], [is_notifiable], [date_updated] " +
                                  "from [chat_members] " +
                                  "where chat_id = @chatId and @dateFrom <= [date_updated]" +
                                  "and (@deleted = 1 or is_deleted = 0)"
                };
                _paramChatId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
                _paramFromDate = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateFrom" };
                _paramWithDeleted = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@deleted" };
                _command.Parameters.Add(_paramChatId);
                _command.Parameters.Add(_paramFromDate);
                _command.Parameters.Add(_paramWithDeleted);
            }

            /// <summary>
            /// Each call overwrites the parameters this instance shares, so calls on one instance
            /// must not overlap; await one before starting the next.
            /// </summary>
            public async Task<List<DChatMember>> SelectAsync(Guid chatId, DateTime dateFromUtc, bool withDeleted = false, bool withViewers = false)
            {
                _paramFromDate.Value = dateFromUtc;
                _paramChatId.Value = chatId;
                _paramWithDeleted.Value = withDeleted;
                var result = new List<DChatMember>();
                // The reader is closed before the list is returned, so writes on the same
                // connection can follow.
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        var chatMember = new DChatMember();
                        chatMember.ChatId = (Guid)reader["chat_id"];
                        // Convert.ToInt32 takes whatever integer width the provider returns, where
                        // an (int) cast of a boxed long would throw.
                        chatMember.PersonId = Convert.ToInt32(reader["person_id"]);
                        chatMember.IsAdmin = (bool)reader["is_admin"];
                        chatMember.IsDeleted = (bool)reader["is_deleted"];
                        chatMember.IsNotifiable = (bool)reader["is_notifiable"];
                        chatMember.DateUpdatedUtc = (DateTime)reader["date_updated"];
                        result.Add(chatMember);
                    }
                }
                return result;
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }

        public class ChatMemberUpdater : IChatMembersUpdater
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramChatId;
            private readonly SQLiteParameter _paramPersonId;
            private readonly SQLiteParameter _paramIsAdmin;
            private readonly SQLiteParameter _paramIsDeleted;
            private readonly SQLiteParameter _paramIsNotifiable;
            private readonly SQLiteParameter _paramDateUpdated;

            public ChatMemberUpdater(SQLiteConnection connection)
            {
                // REPLACE is SQLite's INSERT OR REPLACE: a row that clashes on a unique constraint
                // is replaced instead of failing.
                _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [chat_members] (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated) VALUES (@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated)" };
                _paramChatId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
                _paramPersonId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@personId" };
                _paramIsAdmin = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isAdmin" };
                _paramIsDeleted = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isDeleted" };
                _paramIsNotifiable = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isNotifiable" };
                _paramDateUpdated = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateUpdated" };
                _command.Parameters.Add(_paramChatId);
                _command.Parameters.Add(_paramPersonId);
                _command.Parameters.Add(_paramIsAdmin);
                _command.Parameters.Add(_paramIsDeleted);
                _command.Parameters.Add(_paramIsNotifiable);
                _command.Parameters.Add(_paramDateUpdated);
            }

            /// <summary>
            /// Fills the shared parameters from the member; as with the selector, only one call per
            /// instance may run at a time.
            /// </summary>
            public async Task UpdateAsync(DChatMember chatMember)
            {
                _paramChatId.Value = chatMember.ChatId;
                _paramPersonId.Value = chatMember.PersonId;
                _paramIsAdmin.Value = chatMember.IsAdmin;
                _paramIsDeleted.Value = chatMember.IsDeleted;
                _paramIsNotifiable.Value = chatMember.IsNotifiable;
                _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
                await _command.ExecuteNonQueryAsync();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }
    }
}
