using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using SQLiteCommand = System.Data.SQLite.SQLiteCommand;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Marks a chat as read for one person by deleting their pending rows from message_person.
    /// </summary>
    class MessageReadUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramDate;

        public MessageReadUpdater(SQLiteConnection connection)
        {
            // Runs directly on the connection it is given rather than through the pool. Rows dated
            // at or before readTillDate are removed, and these are the rows the chat-list unread
            // and mention counts come from.
            _command = new System.Data.SQLite.SQLiteCommand(connection)
            {
                CommandText = "delete from [message_person] WHERE chat_id = @chatId and person_id = @personId and date <= @date"
            }; 
            _paramChatId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramPersonId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@personId" };
            _paramDate = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@date" };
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
