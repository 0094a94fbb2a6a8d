/*
 * Stores and reads relations that tie an object to a chat, optionally through a message, with a
 * relation type and a deleted flag. ChatRelationUpdater writes one relation per call on the
 * connection it was given. ChatRelationsSelector lists a chat's relations that are not deleted,
 * through the connection pool. Both reuse one command whose parameters are fields set per call, so
 * an instance serves one call at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    internal class ChatRelationUpdater : IDisposable
    {
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramChatId;
        readonly SQLiteParameter _paramObjId;
        readonly SQLiteParameter _paramType;
        readonly SQLiteParameter _paramMessageId;
        readonly SQLiteParameter _paramIsDeleted;

        public ChatRelationUpdater(SQLiteConnection connection)
        {
            // With REPLACE, a new row that conflicts with a stored one on a uniqueness constraint
            // replaces it instead of failing.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [relations] (object_id, chat_id, type, message_id, is_deleted) VALUES (@objectId, @chatId, @type, @messageId, @isDeleted)"
            };

            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _paramObjId = new SQLiteParameter(DbType.Guid) { ParameterName = "@objectId" };
            _paramType = new SQLiteParameter(DbType.Int16) { ParameterName = "@type" };
            _paramMessageId = new SQLiteParameter(DbType.Guid) { ParameterName = "@messageId" };
            _paramIsDeleted = new SQLiteParameter(DbType.Boolean) { ParameterName = "@isDeleted" };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramIsDeleted);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// The chat id comes from the argument, not from the relation object. MessageId may be null
        /// for a relation that has no message.
        /// </summary>
        public async Task ExecuteAsync(DChatRelation relation, Guid chatId)
        {
            _paramChatId.Value = chatId;
            _paramObjId.Value = relation.ObjectId;
            _paramType.Value = relation.Type;
            _paramMessageId.Value = relation.MessageId;
            _paramIsDeleted.Value = relation.IsDeleted;

            await _command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Lists the relations of one chat that are not flagged deleted, through the connection pool.
    /// </summary>
    public class ChatRelationsSelector : IDisposable
    {
        readonly IConnectionPool _connectionPool;
        readonly SQLiteCommand _command;
        readonly SQLiteParameter _paramChatId;

        public ChatRelationsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand()
            {
                CommandText =
                "select " +
                "     [object_id], " +
                "     [type], " +
                "     [message_id]" +
                "from " +
                "     [relations] " +
                "where " +
                "     [chat_id] = @chatId and " +
                "     [is_deleted] = 0"
            };
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };

            _command.Parameters.Add(_paramChatId);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// Deleted relations are filtered out by the query, so they never appear in the result; a
        /// chat with no rows yields an empty list.
        /// </summary>
        public async Task<List<DChatRelation>> ExecuteAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;
            return await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    List<DChatRelation> list = new();
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            var relation = new DChatRelation();
                            relation.ObjectId = (Guid)reader["object_id"];
                            // Convert.ToInt32 runs before the enum cast, so the value converts
                            // whatever integer width the provider returns.
                            relation.Type = (ChatRelationType)Convert.ToInt32(reader["type"]);
                            // as Guid? turns a DBNull column value into null, so relations stored
                            // without a message come back with MessageId null.
                            var messageId = reader["message_id"];
                            if (messageId != null) relation.MessageId = messageId as Guid?;

                            list.Add(relation);
                        }
                    }
                    return list;
                }
                )
                ;
        }
    }
}
