using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    class MessageReadUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramDate;

        public MessageReadUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "delete from [message_person] WHERE chat_id = @chatId and person_id = @personId and date <= @date"
            };

            _paramChatId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramPersonId = new SQLiteParameter()
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _paramDate = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@date"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramDate);
        }

        public async Task ExecuteAsync(Guid chatId, int personId, DateTime readTillDate)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;
            _paramDate.Value = readTillDate;

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
