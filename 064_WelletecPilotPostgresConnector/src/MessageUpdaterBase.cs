/*
 * Holds the eight message parameters shared by the message insert commands. The constructor
 * creates them under fixed names and attaches them to the command built from the SQL a subclass
 * passes in. BindParameters copies a message's fields into them. A subclass's SQL must therefore
 * use exactly these placeholder names. It must also call BindParameters before each execution,
 * since otherwise the values from the previous message are sent.
 */
using System;
using System.Data;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public abstract class MessageUpdaterBase : DisposableCommandBase
    {
        protected readonly NpgsqlParameter _paramId;
        protected readonly NpgsqlParameter _paramData;
        protected readonly NpgsqlParameter _paramCreator;
        protected readonly NpgsqlParameter _paramDateTimeServer;
        protected readonly NpgsqlParameter _paramDateTimeLocal;
        protected readonly NpgsqlParameter _paramChat;
        protected readonly NpgsqlParameter _paramRelatedMessage;
        protected readonly NpgsqlParameter _paramType;

        protected MessageUpdaterBase(NpgsqlConnection connection, string command)
            : base(connection, command)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };
            _paramCreator = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@creatorId" };
            // Both dates are typed through NpgsqlDbType, so they are sent as timestamp with time
            // zone.
            _paramDateTimeServer = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@dateTimeServer" };
            _paramDateTimeLocal = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@dateTimeLocal" };
            _paramChat = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramRelatedMessage = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@relatedMessageId" };
            _paramType = new NpgsqlParameter { DbType = DbType.Int16, ParameterName = "@type" };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramCreator);
            _command.Parameters.Add(_paramDateTimeServer);
            _command.Parameters.Add(_paramDateTimeLocal);
            _command.Parameters.Add(_paramChat);
            _command.Parameters.Add(_paramRelatedMessage);
            _command.Parameters.Add(_paramType);
        }

        protected void BindParameters(DMessage obj)
        {
            _paramId.Value                 = obj.Id;
            // Missing data becomes SQL NULL via DBNull.Value. The cast to object? lets the data
            // value and DBNull meet in one ?? expression.
            _paramData.Value               = (object?)obj.Data ?? DBNull.Value;
            _paramCreator.Value            = obj.CreatorId;
            _paramDateTimeServer.Value     = obj.ServerDate;
            _paramDateTimeLocal.Value      = obj.LocalDate;
            _paramChat.Value               = obj.ChatId;
            // A message without a related message stores NULL in related_message_id.
            _paramRelatedMessage.Value     = obj.RelatedMessageId.HasValue
                                             ? obj.RelatedMessageId.Value
                                             : DBNull.Value;
            // The message type enum is written as its numeric value.
            _paramType.Value               = (int)obj.Type;
        }
    }
}
