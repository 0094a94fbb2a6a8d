using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using SQLiteCommand = System.Data.SQLite.SQLiteCommand;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Stores a message. Inserting an id that already exists is a no-op, not an error.
    /// </summary>
    class MessageUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramCreator;
        private readonly SQLiteParameter _paramDateTimeServer;
        private readonly SQLiteParameter _paramDateTimeLocal;
        private readonly SQLiteParameter _paramChat;
        private readonly SQLiteParameter _paramRelatedMessage;
        private readonly SQLiteParameter _paramType;

        public MessageUpdater(SQLiteConnection connection)
        {
            // INSERT ... SELECT ... WHERE NOT EXISTS makes repeated delivery of the same message
            // idempotent. The first stored copy is kept and later data for that id is discarded.
            _command = new System.Data.SQLite.SQLiteCommand(connection)
            {
                CommandText =
                    "INSERT INTO [messages] " +
                    "(id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type) " +
                    "SELECT @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type " +
                    "WHERE NOT EXISTS(SELECT 1 FROM [messages] WHERE id = @id);"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramData = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@data" };
            _paramCreator = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@creatorId" };
            _paramDateTimeServer = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateTimeServer" };
            _paramDateTimeLocal = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateTimeLocal" };
            _paramChat = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramRelatedMessage = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@relatedMessageId" };
            // Type is bound as Int16, so MessageType values must fit in that range.
            _paramType = new SQLiteParameter { DbType = DbType.Int16, ParameterName = "@type" };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramCreator);
            _command.Parameters.Add(_paramDateTimeServer);
            _command.Parameters.Add(_paramDateTimeLocal);
            _command.Parameters.Add(_paramChat);
            _command.Parameters.Add(_paramRelatedMessage);
            _command.Parameters.Add(_paramType);
        }

        public async Task ExecuteAsync(Welletec.Pilot.DataClasses.DMessage obj)
        {
            _paramId.Value = obj.Id;
            _paramData.Value = obj.Data;
            _paramCreator.Value = obj.CreatorId;
            _paramDateTimeServer.Value = obj.ServerDate; 
            _paramDateTimeLocal.Value = obj.LocalDate;
            _paramChat.Value = obj.ChatId;
            _paramRelatedMessage.Value = obj.RelatedMessageId;
            _paramType.Value = obj.Type;
            await _command.ExecuteNonQueryAsync();
        }
        
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
