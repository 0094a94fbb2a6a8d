/*
 * Reads the non-deleted relations of one chat from message_relations and maps each row to a
 * DChatRelation with its object id, relation type and optional message id. Command setup and
 * disposal come from DisposableCommandBase. The constructor attaches the chat id parameter, and
 * SelectAsync sets its value before each run.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatRelationsSelector : DisposableCommandBase
    {
        private const string COMMAND =
        "select " +
            "     object_id,     type,      message_id " +
        "from " +
            "     message_relations " +
        "where " +
            "     chat_id = @chatId and " +
            "    is_deleted = false";

        private readonly NpgsqlParameter _paramChatId;

        public ChatRelationsSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _command.Parameters.Add(_paramChatId);
        }

        public async Task<List<DChatRelation>> SelectAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;
            var result = new List<DChatRelation>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var relation = new DChatRelation();
                    relation.ObjectId = (Guid)reader["object_id"];
                    // The stored integer is cast straight to the enum, so a value with no matching
                    // member passes through unchanged.
                    relation.Type = (ChatRelationType)Convert.ToInt32(reader["type"]);
                    // A SQL null arrives as DBNull rather than null; the as-cast below turns it
                    // into a null MessageId.
                    var messageId = reader["message_id"];
                    if (messageId != null)
                        relation.MessageId = messageId as Guid?;
                    result.Add(relation);
                }
            }
            return result;
        }
    }
}
