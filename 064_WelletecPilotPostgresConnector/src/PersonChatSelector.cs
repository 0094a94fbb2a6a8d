/*
 * Reads one chat by id, left-joined with the given person's own row in chat_members, so a chat the
 * person never joined still comes back as a row. The chat columns go through ChatSelector.GetChat
 * under the aliases it reads. Three boolean columns computed in SQL become the person's standing
 * in the chat.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Selects one chat together with the person's standing in it: live member, admin, and the
    /// last live admin (no other live member is admin).
    /// </summary>
    public class PersonChatSelector : IDisposable
    {
        /// <summary>
        /// is_last_admin is true when the person is a live admin and the subquery finds no other
        /// live admin; for example, with live admins 5 and 8 it is false for 5, and it turns true
        /// once 8 is deleted.
        /// </summary>
        private const string COMMAND =
            "select c.name as chatName, c.description as chatDescription, c.creator_id as chatCreator, " +
            "c.type as chatType, c.creation_date_utc as creationDateUtc, " +
            "(cm.person_id is not null and cm.is_deleted = false) as is_member, " +
            "(cm.person_id is not null and cm.is_deleted = false and cm.is_admin = true) as is_admin, " +
            "(cm.person_id is not null and cm.is_deleted = false and cm.is_admin = true " +
            " and not exists (select 1 from chat_members cm2 where cm2.chat_id = c.id and cm2.is_deleted = false and cm2.is_admin = true and cm2.person_id <> @personId)) as is_last_admin " +
            "from chats c " +
            "left join chat_members cm on cm.chat_id = c.id and cm.person_id = @personId " +
            "where c.id = @chatId";

        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;

        public PersonChatSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// Returns null when the chat does not exist.
        /// </summary>
        public async Task<DPersonChat?> SelectAsync(Guid chatId, int personId)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;
            // With no member row, cm.person_id is null, so each flag's "and" chain yields false
            // rather than null, and the bool casts below get a value.
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;
                // c.id is not in the select list, so the id is set from the argument.
                var chat = ChatSelector.GetChat(reader);
                chat.Id = chatId;
                return new DPersonChat
                {
                    DChat = chat,
                    IsMember = (bool)reader["is_member"],
                    IsAdmin = (bool)reader["is_admin"],
                    IsLastAdmin = (bool)reader["is_last_admin"]
                };
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
