/*
 * Reads the recent messages of one chat from SQLite. The query returns only four message types,
 * limits server time to a window and puts the newest first. The constructor builds the command and
 * its four parameters once. Each Select call rebinds their values, runs the reader and turns every
 * row into a DMessage through GetMessage. Dispose releases only the command, so the connection
 * stays with the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    class MessagesSelector2 : IDisposable
    {
        #region select command builder

        private static string BuildSelectCommand()
        {
            // Sorting descending before the limit keeps the latest rows: with maxCount 50 and 200
            // matches, the 50 newest come back, newest first.
            string commandText = @"select messages.id as message_id, messages.data as message_data, messages.creator_id as message_creator_id, messages.date_time_server_utc as message_server_time, messages.date_time_local_utc as message_local_time, messages.chat_id as message_chat_id, messages.related_message_id as message_related_id, messages.type as message_type from messages where " + CommandWhereClause + " order by " + GroupClause + " desc limit @limit";
            return commandText;
        }

        const string GroupClause = "message_server_time";

        static string GetMessageTypeConditionString(MessageType type)
        {
            // The enum's integer value goes straight into the SQL text. The trailing space keeps
            // it apart from the following "or".
            return string.Format("message_type = {0} ", (int)type);
        }

        static string CommandWhereClause
        {
            // The lower bound is exclusive and the upper inclusive. So two windows that meet at
            // one instant never both return a message stamped at that instant.
            get { return @"( message_chat_id = @chatId and ( " + GetMessageTypeConditionString(MessageType.Text) + @"or " + GetMessageTypeConditionString(MessageType.System) + @"or " + GetMessageTypeConditionString(MessageType.ClosedChat) + @"or " + GetMessageTypeConditionString(MessageType.PartedChat) + @") and message_server_time > @dateFrom and message_server_time <= @dateTo )"; }
        }

        #endregion

        private readonly System.Data.SQLite.SQLiteCommand _command;
        private readonly System.Data.SQLite.SQLiteParameter _paramChatId;
        private readonly System.Data.SQLite.SQLiteParameter _paramFromDate;
        private readonly System.Data.SQLite.SQLiteParameter _paramToDate;
        private readonly System.Data.SQLite.SQLiteParameter _paramLimit;

        /// <summary>
        /// The parameters are named, so the order in which they are added does not have to match
        /// the SQL.
        /// </summary>
        public MessagesSelector2(System.Data.SQLite.SQLiteConnection connection)
        {
            _command = new System.Data.SQLite.SQLiteCommand(connection);
            _command.CommandText = BuildSelectCommand();

            _paramFromDate = new System.Data.SQLite.SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateFrom" };
            _paramToDate = new System.Data.SQLite.SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateTo" };
            _paramChatId = new System.Data.SQLite.SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramLimit = new System.Data.SQLite.SQLiteParameter { DbType = DbType.Int32, ParameterName = "@limit" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// All calls share the same parameter objects. Each call must finish before the next one on
        /// this instance rebinds them.
        /// </summary>
        public List<DMessage> Select(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramLimit.Value = maxCount;

            var result = new List<DMessage>();
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var message = GetMessage(reader);
                    result.Add(message);
                }
            }

            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// The keys here are the aliases from the select list, so any reader passed in must expose
        /// those same column names.
        /// </summary>
        public static DMessage GetMessage(System.Data.SQLite.SQLiteDataReader reader)
        {
            var message = new DMessage
            {
                Id = (Guid)reader["message_id"],
                Data = reader["message_data"] as byte[],
                CreatorId = (int)reader["message_creator_id"],
                ServerDate = (DateTime)reader["message_server_time"],
                LocalDate = (DateTime)reader["message_local_time"],
                ChatId = (Guid)reader["message_chat_id"],
                Type = (MessageType)Convert.ToInt32(reader["message_type"]),
            };
            var relatedMessageId = reader["message_related_id"];
            // The "as Guid?" cast leaves RelatedMessageId null when the column holds anything
            // other than a Guid, such as a database null.
            if (relatedMessageId != null)
            {
                message.RelatedMessageId = relatedMessageId as Guid?;
            }
            return message;
        }
    }
}
