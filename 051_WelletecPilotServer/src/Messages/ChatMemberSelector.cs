/*
 * Looks up one active membership of a person in a chat and maps it to a DChatMember. The command
 * and its two parameters are built once in the constructor and reused. ExecuteAsync writes the
 * parameter values, then hands the command to the connection pool with a delegate that reads at
 * most one row. Because the values live in shared fields, one instance serves one call at a time.
 * GetChatMember is static and can map any reader that is positioned on a row with these column
 * names.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.Server.Messages
{
    internal class ChatMemberSelector : IDisposable
    {
        readonly IConnectionPool _connectionPool;
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramChatId;
        readonly SQLiteParameter _paramPersonId;

        public ChatMemberSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Created without a connection, the command is run only through the pool's
            // ExecuteCommandAsync. Rows with is_deleted set are excluded, so a removed member
            // reads as absent.
            _command = new SQLiteCommand()
            {
                CommandText =
                "select [chat_id], [person_id], [is_admin], [is_deleted], [is_notifiable], [date_updated], [is_viewer_only] " +
                "from [chat_members] where chat_id = @chatId and @personId = [person_id] and is_deleted = 0"
            };

            _paramChatId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId",
            };

            _paramPersonId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task<DChatMember> ExecuteAsync(Guid chatId, int personId)
        {
            _paramPersonId.Value = personId;
            _paramChatId.Value = chatId;
            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // No row means the person is not an active member of this chat, and null
                        // is returned.
                        if (!(await reader.ReadAsync()))
                            return null;
                        return GetChatMember(reader);
                    }
                }
                );

        }

        public static DChatMember GetChatMember(DbDataReader reader)
        {
            // Convert.ToInt32 accepts person_id whatever integer width the provider hands back,
            // where unboxing a boxed long with an (int) cast would throw. The other columns are
            // cast directly.
            var chatMember = new DChatMember
            {
                ChatId = (Guid)reader["chat_id"],
                PersonId = Convert.ToInt32(reader["person_id"]),
                IsAdmin = (bool)reader["is_admin"],
                IsDeleted = (bool)reader["is_deleted"],
                IsNotifiable = (bool)reader["is_notifiable"],
                DateUpdatedUtc = (DateTime)reader["date_updated"],
                IsViewerOnly = (bool)reader["is_viewer_only"],
            };
            return chatMember;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
