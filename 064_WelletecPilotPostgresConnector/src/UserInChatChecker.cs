/*
 * Checks whether a person is a current, non-deleted member of a chat by running select 1 on
 * chat_members and reporting whether any row came back. Command setup and disposal come from
 * DisposableCommandBase.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class UserInChatChecker : DisposableCommandBase
    {
        private const string COMMAND = 
            "select " +
                "1 " +
            "from " +
                "chat_members " +
            "where " +
                "chat_id = @chatId and " +
                "person_id = @personId and is_deleted = false";

        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramChatId;

        public UserInChatChecker(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramPersonId);
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _command.Parameters.Add(_paramChatId);
        }

        public async Task<bool> CheckAsync(int personId, Guid chatId)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;
            using (var reader = await _command.ExecuteReaderAsync())
                return await reader.ReadAsync();
        }
    }
}
