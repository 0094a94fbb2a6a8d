/*
 * Returns the ids of the people who are current members of one chat, skipping membership rows
 * flagged is_deleted. The command and its chat-id parameter are built once in the constructor, and
 * each SelectAsync call overwrites the parameter value before executing.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatAllMembersSelector
        : DisposableCommandBase
    {
        private const string COMMAND = "select person_id from chat_members where chat_id = @chatId and is_deleted = false";

        private readonly NpgsqlParameter _paramChatId;

        public ChatAllMembersSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };


            _command.Parameters.Add(_paramChatId);
        }

        public async Task<System.Collections.Generic.List<Int32>> SelectAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                var res = new System.Collections.Generic.List<Int32>();
                while (await reader.ReadAsync())
                {
                    // An unknown chat, or one with no live members, gives an empty list rather
                    // than null.
                    res.Add(reader.GetInt32(0));
                }
                return res;
            }
        }
    }
}
