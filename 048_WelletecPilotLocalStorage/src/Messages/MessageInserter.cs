/*
 * Inserts messages into the SQLite messages table through one parameterized command that is built
 * once and reused. The constructor binds eight parameters to the command; each Insert only
 * overwrites their values and executes. Dispose releases the command, while the connection stays
 * with the caller. Rows whose id already exists are skipped, so inserting the same message twice
 * leaves the first row as it was.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    class MessageInserter : IDisposable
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

        public MessageInserter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "INSERT INTO [messages] (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type) SELECT @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type WHERE NOT EXISTS(SELECT 1 FROM [messages] WHERE id = @id);"
            };
            _paramId = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@id"};
            _paramData = new SQLiteParameter {DbType = DbType.Binary, ParameterName = "@data"};
            _paramCreator = new SQLiteParameter {DbType = DbType.Int32, ParameterName = "@creatorId"};
            _paramDateTimeServer = new SQLiteParameter {DbType = DbType.DateTime, ParameterName = "@dateTimeServer"};
            _paramDateTimeLocal = new SQLiteParameter {DbType = DbType.DateTime, ParameterName = "@dateTimeLocal"};
            _paramChat = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@chatId"};
            _paramRelatedMessage = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@relatedMessageId" };
            // Each DbType tells the provider how to bind its value; the message Type is bound as a
            // 16-bit integer.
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

        public void Insert(DMessage obj)
        {
            // Every parameter is reassigned before executing, so no value from the previous
            // message carries over. Because the parameters are shared state, Insert calls on one
            // instance must not overlap.
            _paramId.Value = obj.Id;
            _paramData.Value = obj.Data;
            _paramCreator.Value = obj.CreatorId;
            _paramDateTimeServer.Value = obj.ServerDate;
            _paramDateTimeLocal.Value = obj.LocalDate;
            _paramChat.Value = obj.ChatId;
            _paramRelatedMessage.Value = obj.RelatedMessageId;
            _paramType.Value = obj.Type;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
