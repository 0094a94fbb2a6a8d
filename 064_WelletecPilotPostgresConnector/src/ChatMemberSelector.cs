/*
 * Looks up the single live membership row of one person in one chat and maps it to a DChatMember.
 * ChatMembersSelector also uses the static GetChatMember mapper, so both queries must return every
 * column it reads under the same names. Parameter values are overwritten on each call, so one
 * instance serves one query at a time.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatMemberSelector
        : DisposableCommandBase
    {
        private const string COMMAND =
            "select chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated, is_viewer_only from chat_members where chat_id = @chatId and @personId = person_id and is_deleted = false";
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;

        public ChatMemberSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramPersonId = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task<DChatMember> SelectAsync(Guid chatId, int personId)
        {
            _paramPersonId.Value = personId;
            _paramChatId.Value = chatId;

            using (var reader = await _command.ExecuteReaderAsync())
                if (await reader.ReadAsync())
                    return GetChatMember(reader);

            // Null means there is no matching live membership.
            return null;
        }

        public static DChatMember GetChatMember(NpgsqlDataReader reader)
        {
            // Columns are read by name rather than position, so the select lists here and in
            // ChatMembersSelector can order them differently. person_id goes through
            // Convert.ToInt32, while the bools and the date are cast directly and need the exact
            // stored types.
            return new DChatMember
            {
                ChatId = (Guid)reader["chat_id"],
                PersonId = Convert.ToInt32(reader["person_id"]),
                IsAdmin = (bool)reader["is_admin"],
                IsDeleted = (bool)reader["is_deleted"],
                IsNotifiable = (bool)reader["is_notifiable"],
                IsViewerOnly = (bool)reader["is_viewer_only"],
                DateUpdatedUtc = (DateTime)reader["date_updated"]
            };
        }
    }
}
