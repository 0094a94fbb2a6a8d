using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Marks as read every message of one chat that a person received up to a given time. A read
    /// message has no message_person row, as in MessageIsReadStatusUpdater, so the rows are
    /// deleted.
    /// </summary>
    public class MessageReadUpdater : DisposableCommandBase
    {
        private const string COMMAND = "delete from message_person where chat_id = @chatId and person_id = @personId and date <= @date";

        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramDate;

        public MessageReadUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _paramDate = new NpgsqlParameter { ParameterName = "@date", DbType = DbType.DateTime };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramDate);
        }

        public async Task UpdateAsync(Guid chatId, int personId, DateTime readTillDate)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;
            _paramDate.Value = readTillDate;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
