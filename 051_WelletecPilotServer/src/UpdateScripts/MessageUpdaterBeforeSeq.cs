/*
 * Inserts DMessage rows into a SQLite messages table through one prepared command whose parameters
 * are created once and refilled for each message. The constructor builds the statement and binds
 * eight named parameters to it. ExecuteAsync copies one message's fields into those parameters and
 * runs the insert. Dispose releases the command. The column list has no sequence column. Because
 * the parameters are shared fields, each ExecuteAsync call should be awaited before the next one
 * starts.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Копия от OldMessageUpdater до добавления sequence
    /// </summary>
    public class MessageUpdaterBeforeSeq: IDisposable
    {
        private readonly SQLiteCommand _insertCommand;

        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramCreator;
        private readonly SQLiteParameter _paramDateTimeServer;
        private readonly SQLiteParameter _paramDateTimeLocal;
        private readonly SQLiteParameter _paramChat;
        private readonly SQLiteParameter _paramRelatedMessage;
        private readonly SQLiteParameter _paramType;

        public MessageUpdaterBeforeSeq(SQLiteConnection connection)
        {
            // The INSERT ... SELECT ... WHERE NOT EXISTS form inserts nothing when a row with the
            // same id is already present, so passing the same message twice leaves a single row.
            _insertCommand = new SQLiteCommand(connection)
            {
                CommandText = "INSERT INTO [messages] (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type)" +
                              " SELECT @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type" +
                              " WHERE NOT EXISTS(SELECT 1 FROM [messages] WHERE id = @id);"
            };

            // Each parameter is kept in a field so that ExecuteAsync only assigns Value and never
            // rebuilds the command text or the parameter list.
            _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramData = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@data" };
            _paramCreator = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@creatorId" };
            _paramDateTimeServer = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateTimeServer" };
            _paramDateTimeLocal = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateTimeLocal" };
            _paramChat = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramRelatedMessage = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@relatedMessageId" };
            _paramType = new SQLiteParameter { DbType = DbType.Int16, ParameterName = "@type" };

            // Parameters are bound by name, so @id is added once but serves both the inserted
            // value and the NOT EXISTS check.
            _insertCommand.Parameters.Add(_paramId);
            _insertCommand.Parameters.Add(_paramData);
            _insertCommand.Parameters.Add(_paramCreator);
            _insertCommand.Parameters.Add(_paramDateTimeServer);
            _insertCommand.Parameters.Add(_paramDateTimeLocal);
            _insertCommand.Parameters.Add(_paramChat);
            _insertCommand.Parameters.Add(_paramRelatedMessage);
            _insertCommand.Parameters.Add(_paramType);
        }

        public async Task ExecuteAsync(DMessage obj)
        {
            _paramId.Value = obj.Id;
            _paramData.Value = obj.Data;
            _paramCreator.Value = obj.CreatorId;
            _paramDateTimeServer.Value = obj.ServerDate;
            _paramDateTimeLocal.Value = obj.LocalDate;
            _paramChat.Value = obj.ChatId;
            _paramRelatedMessage.Value = obj.RelatedMessageId;
            _paramType.Value = obj.Type;

            await _insertCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Only the command is disposed; the connection passed to the constructor stays open and
        /// remains owned by the caller.
        /// </summary>
        public void Dispose()
        {
            _insertCommand.Dispose();
        }
    }
}
