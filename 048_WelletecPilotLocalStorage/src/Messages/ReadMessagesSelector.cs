/*
 * Finds the read-receipt messages that point at a given message id in the SQLite messages table.
 * The constructor builds one command with a single Guid parameter, and each Select call rebinds
 * that parameter and reruns the command. MessagesSelector.GetMessage turns each row into a
 * DMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    class ReadMessagesSelector:IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramMessageId;
        public ReadMessagesSelector(SQLiteConnection connection)
        {
            // The message type is written into the SQL text as its integer value, while the
            // message id stays a parameter so one command serves every lookup.
            _command = new SQLiteCommand(connection)
            {
                CommandText = $"select messages.id as message_id, messages.data as message_data, messages.creator_id as message_creator_id, messages.date_time_server_utc as message_server_time, messages.date_time_local_utc as message_local_time, messages.chat_id as message_chat_id, messages.related_message_id as message_related_id, messages.type as message_type from messages where "+
                $"type = {(int)MessageType.MessageRead} "+
                $"and message_related_id = @messageId"
            };

            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId"};

            _command.Parameters.Add(_paramMessageId);
        }

        public IEnumerable<DMessage> Select(Guid messageId)
        {
            // Each call overwrites the shared parameter before the command runs.
            _paramMessageId.Value = messageId;
            var messages = new List<DMessage>();

            // Rows are copied into a list so the reader is closed before returning; an id with no
            // read messages yields an empty list.
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var message = MessagesSelector.GetMessage(reader);
                    messages.Add(message);
                }
            }
            return messages;
        }

        /// <summary>
        /// Only the command is disposed; the connection passed to the constructor is left open.
        /// </summary>
        public void Dispose() => _command.Dispose();
    }
}
