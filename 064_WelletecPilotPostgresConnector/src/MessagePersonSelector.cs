/*
 * Gathers, for one person, the unsent message_person entries dated after a given time, each paired
 * with that person's membership in the message's chat. A three-way join ties messages to
 * chat_members by chat and to message_person by message id. The message columns are mapped by
 * MessageSelector.GetMessage, and the aliased membership columns are mapped inline into a
 * DChatMember.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagePersonSelector
        : DisposableCommandBase
    {
        private const string COMMAND =
            "select messages.id, messages.data, messages.creator_id, messages.date_time_server_utc, " +
            "messages.date_time_local_utc, messages.chat_id, messages.related_message_id, messages.type, " +
            "chat_members.chat_id AS chat_mem_chat_id, " +
            "chat_members.person_id AS chat_mem_person_id, " +
            "chat_members.is_admin AS chat_mem_is_admin, " +
            "chat_members.is_deleted AS chat_mem_is_deleted, " +
            "chat_members.is_notifiable AS chat_mem_is_notifiable, " +
            "chat_members.date_updated AS chat_mem_date_updated, " +
            "chat_members.is_viewer_only AS chat_mem_is_viewer_only " +
            "from messages " +
            "inner join chat_members " +
            "on  chat_members.chat_id = messages.chat_id " +
            "inner join " +
            "     message_person " +
            "on messages.id = message_person.message_id " +
            "where message_person.person_id = @personId and message_person.date > @dateFrom and chat_members.is_notifiable = true and message_person.isSent = false and chat_members.person_id = @personId ";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramDateFrom;

        public MessagePersonSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _command.Parameters.Add(_paramPersonId);

            _paramDateFrom = new NpgsqlParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };

            _command.Parameters.Add(_paramDateFrom);
        }

        public async Task<System.Collections.Generic.List<(DMessage message, DChatMember chatMember)>> SelectAsync(int personId, DateTime fromDate)
        {
            _paramPersonId.Value = personId;
            _paramDateFrom.Value = fromDate;

            var result = new System.Collections.Generic.List<(DMessage message, DChatMember chatMember)>();
            using (var reader = await _command.ExecuteReaderAsync())
                while (await reader.ReadAsync())
                {
                    var message = MessageSelector.GetMessage(reader);
                    // Id is set from the id column after GetMessage maps the row.
                    message.Id = (Guid)reader["id"];
                    var chatMember = new DChatMember
                    {
                        ChatId = (Guid)reader["chat_mem_chat_id"],
                        PersonId = Convert.ToInt32(reader["chat_mem_person_id"]),
                        IsAdmin = (bool)reader["chat_mem_is_admin"],
                        IsDeleted = (bool)reader["chat_mem_is_deleted"],
                        IsNotifiable = (bool)reader["chat_mem_is_notifiable"],
                        IsViewerOnly = (bool)reader["chat_mem_is_viewer_only"],
                        DateUpdatedUtc = (DateTime)reader["chat_mem_date_updated"]
                    };

                    result.Add((message, chatMember));
                }

            return result;
        }
    }
}
