/*
 * Upserts one message relation of a chat, keyed by object and chat. A new pair inserts a row; an
 * existing pair has its type, message and deleted flag replaced. The constructor attaches five
 * reused parameters to the inherited command. UpdateAsync fills them from a relation plus a
 * separately passed chat id, then executes.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatRelationUpdater : DisposableCommandBase
    {
        private const string COMMAND = "insert INTO message_relations (object_id, chat_id, type, message_id, is_deleted) " +
                                       "VALUES (@objectId, @chatId, @type, @messageId, @isDeleted) on conflict (object_id, chat_id) " +
                                       "do update set type = excluded.type, message_id = excluded.message_id, is_deleted = excluded.is_deleted;";

        private readonly NpgsqlParameter _paramChatId;  
        private readonly NpgsqlParameter _paramObjId;
        private readonly NpgsqlParameter _paramType;
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramIsDeleted;

        public ChatRelationUpdater(NpgsqlConnection connection)
          : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramObjId = new NpgsqlParameter { ParameterName = "@objectId", DbType = DbType.Guid };
            _paramType = new NpgsqlParameter { ParameterName = "@type", DbType = DbType.Int16 };
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = DbType.Guid };
            _paramIsDeleted = new NpgsqlParameter { ParameterName = "@isDeleted", DbType = DbType.Boolean };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramIsDeleted);
        }

        /// <summary>
        /// The chat id comes from the caller rather than from the relation, so the same relation
        /// object written under two chats produces two rows.
        /// </summary>
        public async Task UpdateAsync(DChatRelation relation, Guid chatId)
        {
            _paramChatId.Value = chatId;
            _paramObjId.Value = relation.ObjectId;
            _paramType.Value = (int)relation.Type;

            // A relation without a message stores NULL in message_id through DBNull.Value, the
            // ADO.NET marker for SQL NULL. On conflict this also clears a message id stored
            // earlier.
            if (relation.MessageId.HasValue)
            {
                _paramMessageId.Value = relation.MessageId;
            }
            else
            {
                _paramMessageId.Value = DBNull.Value;
            }

            _paramIsDeleted.Value = relation.IsDeleted;

            await _command.ExecuteNonQueryAsync();
        }
    }
}
