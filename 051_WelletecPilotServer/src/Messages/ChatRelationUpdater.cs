/*
 * Writes and reads chat relation rows in the relations table. ChatRelationUpdater upserts one
 * relation per call on a connection it is handed, and ChatRelationsSelector lists the undeleted
 * relations of one chat through the connection pool. Both build a single command with fixed
 * parameter objects in the constructor and change only the parameter values per call, so a call
 * must finish before the next one sets new values. The updater stores IsDeleted instead of
 * removing rows, and the selector filters on is_deleted = 0, so soft-deleted relations drop out of
 * reads.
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
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramObjId;
        private readonly SQLiteParameter _paramType;
        private readonly SQLiteParameter _paramMessageId;
        private readonly SQLiteParameter _paramIsDeleted;
        public ChatRelationUpdater(SQLiteConnection connection)
        {
            // REPLACE makes the write an upsert: if the new row clashes with an existing row on a
            // primary or unique key, SQLite deletes that row and inserts this one, so sending the
            // same relation again overwrites its message id and deleted flag.
            _command = new SQLiteCommand(connection) 
            { 
                CommandText = 
                        "REPLACE INTO [relations] (object_id, chat_id, type, message_id, is_deleted) VALUES (@objectId, @chatId, @type, @messageId, @isDeleted)"
            };

            _paramChatId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@chatId"
            };
            _paramObjId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@objectId"
            };
            _paramType = new SQLiteParameter(DbType.Int16)
            {
                ParameterName = "@type"
            };
            _paramMessageId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@messageId"
            };
            _paramIsDeleted = new SQLiteParameter(DbType.Boolean)
            {
                ParameterName = "@isDeleted"
            };
            // Parameters bind by name, so the order of these Add calls need not follow the
            // placeholders in the SQL.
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
        /// The chat id comes from the caller, not from the relation, so one relation object is
        /// written under whichever chat is given; the command runs on the connection passed to the
        /// constructor.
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

    public class ChatRelationsSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;

        public ChatRelationsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // No connection is set here; the command is run only through the pool's
            // ExecuteCommandAsync, which receives both the command and the reading delegate.
            _command = new SQLiteCommand
            {
                CommandText =
                        "select      [object_id], " +
                        "    [type], " +
                        "     [message_id]" +
                        "from " +
                        "     [relations] where " +
                        "     [chat_id] = @chatId and " + 
                        "    [is_deleted] = 0"
            };

            _paramChatId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@chatId"
            };
            _command.Parameters.Add(_paramChatId);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        public async Task<List<DChatRelation>> ExecuteAsync(Guid chatId)
        {
            _paramChatId.Value = chatId;
            return await _connectionPool.ExecuteCommandAsync(_command,
               async () =>
               {
                   var result = new List<DChatRelation>();
                   using (var reader = await _command.ExecuteReaderAsync())
                   {
                       while (await reader.ReadAsync())
                       {
                           var relation = new DChatRelation();
                           relation.ObjectId = (Guid)reader["object_id"];
                           // Convert.ToInt32 accepts whatever integer width the provider boxes,
                           // where a direct unboxing cast to the enum would need an exact type
                           // match.
                           relation.Type = (ChatRelationType)Convert.ToInt32(reader["type"]);
                           // A NULL column comes back as DBNull, which the as-cast below turns
                           // into null, so MessageId stays null for relations without a message.
                           var messageId = reader["message_id"];
                           if (messageId != null)
                               relation.MessageId = messageId as Guid?;

                           result.Add(relation);
                       }
                   }
                   return result;
               });
        }
    }
}
