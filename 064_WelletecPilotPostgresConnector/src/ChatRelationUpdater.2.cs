/*
 * Upserts the link between an object and a chat into message_relations, reusing one set of
 * parameters per instance. UpdateAsync takes the chat id separately from the relation and turns a
 * missing MessageId into SQL NULL.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatRelationUpdater : DisposableCommandBase
    {
        /// <summary>
        /// The conflict key is (object_id, chat_id). On a repeat call, type, message_id and
        /// is_deleted are replaced, so a call whose relation has no MessageId clears a message_id
        /// stored earlier for that pair.
        /// </summary>
        const string COMMAND = "insert INTO message_relations (object_id, chat_id, type, message_id, is_deleted) VALUES " +
            "(@objectId, @chatId, @type, @messageId, @isDeleted) " +
            "on conflict (object_id, chat_id) do update set type = excluded.type, message_id = excluded.message_id, is_deleted = excluded.is_deleted;";
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramObjId;
        private readonly NpgsqlParameter _paramType;
        private readonly NpgsqlParameter _paramMessageId;
        private readonly NpgsqlParameter _paramIsDeleted;

        public ChatRelationUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = System.Data.DbType.Guid };
            _paramObjId = new NpgsqlParameter { ParameterName = "@objectId", DbType = System.Data.DbType.Guid };
            _paramType = new NpgsqlParameter { ParameterName = "@type", DbType = System.Data.DbType.Int16 };
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = System.Data.DbType.Guid };
            _paramIsDeleted = new NpgsqlParameter { ParameterName = "@isDeleted", DbType = System.Data.DbType.Boolean };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramIsDeleted);
        }

        public async Task UpdateAsync(DChatRelation relation, Guid chatId)
        {
            _paramChatId.Value = chatId;
            _paramObjId.Value = relation.ObjectId;
            // Type is stored as its numeric enum value.
            _paramType.Value = (int)relation.Type;
            // A nullable MessageId without a value is sent as DBNull.Value, which the insert
            // writes as NULL.
            if(relation.MessageId.HasValue)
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
