/*
 * Loads one chat together with a given person's standing in it: whether they are an active member,
 * an admin, and the only remaining admin. The SQL joins the chat to that person's membership row,
 * if there is one. ExecuteAsync runs the query through the connection pool and turns the single
 * result row into a DPersonChat.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    public class PersonChatSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;

        public PersonChatSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The left join keeps the chat row when the person has no membership, so the flags
            // come back as 0 instead of the row vanishing; a deleted membership also gives 0.
            // is_last_admin is 1 only when the person is an active admin and no other active admin
            // exists. With active admins 5 and 7, person 5 gets 0; once 7 is deleted, 5 gets 1.
            _command = new SQLiteCommand
            {
                CommandText = "SELECT c.name AS chatName, c.description AS chatDescription, " +
                              "c.creator_id AS chatCreator, c.type AS chatType, c.creation_date_utc AS creationDateUtc, " +
                              "CASE WHEN cm.person_id IS NOT NULL AND cm.is_deleted = 0 THEN 1 ELSE 0 END AS is_member, " +
                              "CASE WHEN cm.person_id IS NOT NULL AND cm.is_deleted = 0 AND cm.is_admin = 1 THEN 1 ELSE 0 END AS is_admin, " +
                              "CASE WHEN cm.person_id IS NOT NULL AND cm.is_deleted = 0 AND cm.is_admin = 1 " +
                                    "AND NOT EXISTS (SELECT 1 FROM chat_members cm2 " +
                                                    "WHERE cm2.chat_id = c.id AND cm2.is_deleted = 0 AND cm2.is_admin = 1 AND cm2.person_id <> @personId) " +
                                   "THEN 1 ELSE 0 END AS is_last_admin " +
                              "FROM chats c " +
                              "LEFT JOIN chat_members cm ON cm.chat_id = c.id AND cm.person_id = @personId " +
                              "WHERE c.id = @chatId"
            };

            _paramChatId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramPersonId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@personId" };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// Parameter values are set on the shared command before it runs, so calls on one instance
        /// must not overlap.
        /// </summary>
        public async Task<DPersonChat> ExecuteAsync(Guid chatId, int personId)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;

            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // No row means no chat has this id, and null is returned.
                        if (!await reader.ReadAsync())
                            return null;

                        var chat = ChatSelector.GetChat(reader);
                        // The query does not select the id column, so the id is set from the
                        // argument.
                        chat.Id = chatId;
                        return new DPersonChat
                        {
                            DChat = chat,
                            IsAdmin = Convert.ToBoolean(reader["is_admin"]),
                            IsLastAdmin = Convert.ToBoolean(reader["is_last_admin"]),
                            IsMember = Convert.ToBoolean(reader["is_member"])
                        };
                    }
                });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
