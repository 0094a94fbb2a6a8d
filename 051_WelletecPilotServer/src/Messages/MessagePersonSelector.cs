/*
 * Loads, for one person, each message that has a message_person row for them dated after a given
 * time and still flagged isSent = 0, together with that person's chat_members row for the
 * message's chat. Each result is a pair of the built message and the membership, read from aliased
 * columns so the chat_members fields stay apart from the message columns of the same names. The
 * query runs through the connection pool, with the parameter values set just before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    internal class MessagePersonSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramDateFrom;

        public MessagePersonSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The same @personId filters both message_person and chat_members, so the join picks
            // only the person's own membership rows. A message in a chat where the person has no
            // chat_members row is left out even if a message_person row exists, and deleted
            // memberships are still returned. The date test is strict: a row dated exactly at
            // @dateFrom is skipped.
            _command = new SQLiteCommand
            {
                CommandText =
                    "select messages.id, messages.data, messages.creator_id, messages.date_time_server_utc, messages.date_time_local_utc, messages.chat_id, messages.related_message_id, messages.type, chat_members.chat_id AS chat_mem_chat_id, chat_members.person_id AS chat_mem_person_id, chat_members.is_admin AS chat_mem_is_admin, chat_members.is_deleted AS chat_mem_is_deleted, chat_members.is_notifiable AS chat_mem_is_notifiable, chat_members.date_updated AS chat_mem_date_updated, chat_members.is_viewer_only AS chat_mem_is_viewer_only from messages inner join chat_members on  chat_members.[chat_id] = messages.chat_id inner join      message_person on messages.[id] = message_person.message_id where message_person.[person_id] = @personId and message_person.[date] > @dateFrom and message_person.[isSent] = 0 and chat_members.[person_id] = @personId "
            };

            _paramPersonId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };
            _command.Parameters.Add(_paramPersonId);
            _paramDateFrom = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };
            _command.Parameters.Add(_paramDateFrom);
        }

        public async Task<List<(DMessage, DChatMember)>> ExecuteAsync(int personId, DateTime fromDate)
        {
            _paramPersonId.Value = personId;
            _paramDateFrom.Value = fromDate;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
                      {
                          var result = new List<(DMessage, DChatMember)>();
                          using (var reader = await _command.ExecuteReaderAsync())
                          {
                              while (await reader.ReadAsync())
                              {
                                  var message = MessageSelector.GetMessage(reader);
                                  message.Id = (Guid)reader["id"];
                                  // The chat_mem_ aliases are needed because messages.chat_id
                                  // would otherwise share the name chat_id in the same result row.
                                  var member = new DChatMember
                                  {
                                      ChatId = (Guid)reader["chat_mem_chat_id"],
                                      PersonId = Convert.ToInt32(reader["chat_mem_person_id"]),
                                      IsAdmin = (bool)reader["chat_mem_is_admin"],
                                      IsDeleted = (bool)reader["chat_mem_is_deleted"],
                                      IsNotifiable = (bool)reader["chat_mem_is_notifiable"],
                                      DateUpdatedUtc = (DateTime)reader["chat_mem_date_updated"],
                                      IsViewerOnly = (bool)reader["chat_mem_is_viewer_only"]
                                  };
                                  result.Add((message, member));
                              }
                          }

                          return result;
                      });
        }


        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
