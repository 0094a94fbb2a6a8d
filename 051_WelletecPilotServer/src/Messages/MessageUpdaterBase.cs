using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    public abstract class MessageUpdaterBase : IDisposable
    {
        protected readonly SQLiteCommand _insertCommand;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramCreator;
        private readonly SQLiteParameter _paramDateTimeServer;
        private readonly SQLiteParameter _paramDateTimeLocal;
        private readonly SQLiteParameter _paramChat;
        private readonly SQLiteParameter _paramRelatedMessage;
        private readonly SQLiteParameter _paramType;

        protected MessageUpdaterBase(SQLiteConnection connection, string insertCommandText)
        {
            _insertCommand = new SQLiteCommand(connection)
            {
                CommandText = insertCommandText
            };

            _paramId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };

            _paramData = new SQLiteParameter()
            {
                DbType = DbType.Binary,
                ParameterName = "@data"
            };

            _paramCreator = new SQLiteParameter()
            {
                DbType = DbType.Int32,
                ParameterName = "@creatorId"
            };

            _paramDateTimeServer = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTimeServer"
            };

            _paramDateTimeLocal = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTimeLocal"
            };

            _paramChat = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramRelatedMessage = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@relatedMessageId"
            };

            _paramType = new SQLiteParameter()
            {
                DbType = DbType.Int16,
                ParameterName = "@type"
            };

            _insertCommand.Parameters.Add(_paramId);
            _insertCommand.Parameters.Add(_paramData);
            _insertCommand.Parameters.Add(_paramCreator);
            _insertCommand.Parameters.Add(_paramDateTimeServer);
            _insertCommand.Parameters.Add(_paramDateTimeLocal);
            _insertCommand.Parameters.Add(_paramChat);
            _insertCommand.Parameters.Add(_paramRelatedMessage);
            _insertCommand.Parameters.Add(_paramType);
        }

        protected void BindParameters(DMessage obj)
        {
            _paramId.Value = obj.Id;
            _paramData.Value = (object)obj.Data ?? DBNull.Value;
            _paramCreator.Value = obj.CreatorId;
            _paramDateTimeServer.Value = obj.ServerDate;
            _paramDateTimeLocal.Value = obj.LocalDate;
            _paramChat.Value = obj.ChatId;
            _paramRelatedMessage.Value = (object)obj.RelatedMessageId ?? DBNull.Value;
            _paramType.Value = obj.Type;
        }

        public virtual void Dispose()
        {
            _insertCommand.Dispose();
        }
    }

    public class MessageWithSequenceUpdater : MessageUpdaterBase
    {
        private const string INSERT_COMMAND =
            @"INSERT INTO [messages] (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type, sequence) SELECT @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type, 
       (SELECT COALESCE(MAX(sequence), 0) + 1 FROM [messages] where sequence IS NOT NULL) WHERE NOT EXISTS(SELECT 1 FROM [messages] WHERE id = @id);";

        private readonly SQLiteCommand _selectSequenceCommand;
        private readonly SQLiteParameter _selectParamId;

        public MessageWithSequenceUpdater(SQLiteConnection connection) : base(connection, INSERT_COMMAND)
        {
            _selectSequenceCommand = new SQLiteCommand(connection)
            {
                CommandText = "SELECT sequence FROM [messages] WHERE id = @id;"
            };
            _selectParamId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };
            _selectSequenceCommand.Parameters.Add(_selectParamId);
        }

        public async Task<long> ExecuteAsync(DMessage obj)
        {
            BindParameters(obj);
            await _insertCommand.ExecuteNonQueryAsync();

            _selectParamId.Value = obj.Id;
            var sequence = await _selectSequenceCommand.ExecuteScalarAsync();
            return sequence is DBNull ? 0 : Convert.ToInt64(sequence);
        }

        public override void Dispose()
        {
            _selectSequenceCommand.Dispose();
            base.Dispose();
        }
    }

    public class MessageWithoutSequenceUpdater : MessageUpdaterBase
    {
        private const string INSERT_COMMAND =
            @"INSERT INTO [messages] (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type) SELECT @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type WHERE NOT EXISTS(SELECT 1 FROM [messages] WHERE id = @id);";

        public MessageWithoutSequenceUpdater(SQLiteConnection connection) : base(connection, INSERT_COMMAND)
        {
        }

        public Task ExecuteAsync(DMessage obj)
        {
            BindParameters(obj);
            return _insertCommand.ExecuteNonQueryAsync();
        }
    }
}
