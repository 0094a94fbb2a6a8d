/*
 * Reads message rows page by page from the messages table of a caller-supplied SQLite connection.
 * The constructor builds one command whose WHERE clause comes from MessageTypeHelper's type
 * filter, with LIMIT and OFFSET as positional parameters. ExecuteAsync fills those parameters and
 * maps each row through GetMessage, which is public and static so any reader with the same columns
 * can use it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using System.Threading;
using DMessage = Welletec.Pilot.DataClasses.DMessage;

namespace Welletec.Pilot.Server.Messages
{
    public class AllTextMessagesSelector
        : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLimit;
        private readonly SQLiteParameter _paramOffset;
        public AllTextMessagesSelector(SQLiteConnection connection)
        {            
            // Rows are ordered by server time, so limit 50 with offset 100 returns the 101st to
            // 150th message in that order.
            _command = new SQLiteCommand(connection)
            {
                CommandText = $"SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type FROM [messages] WHERE ( {MessageTypeHelper.GetTypesToLoadInSearchSqlRequest("type")}) ORDER BY date_time_server_utc LIMIT ? OFFSET ?"
            };
            // Both parameters are unnamed and bind to the two ? placeholders in the order they are
            // added, limit first.
            _paramLimit = new SQLiteParameter { DbType = System.Data.DbType.Int64 };
            _paramOffset = new SQLiteParameter() { DbType = System.Data.DbType.Int64};                             
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);
        }

        public async Task<List<DMessage>> ExecuteAsync(long limit, long offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DMessage>();
                while (await reader.ReadAsync())
                {
                    // Cancellation is checked once per row read, so an empty result never throws
                    // even for a cancelled token.
                    ct.ThrowIfCancellationRequested();
                    var d = GetMessage(reader);
                    result.Add(d);
                }
                return result;
            }
        }

        public static DMessage GetMessage(DbDataReader reader)
        {
            var d = new DMessage
            {
                Id = (Guid) reader["id"],
                Data = reader["data"] as byte[],
                CreatorId = (int) reader["creator_id"],
                ServerDate = (DateTime) reader["date_time_server_utc"],
                LocalDate = (DateTime) reader["date_time_local_utc"],
                ChatId = (Guid) reader["chat_id"],
                Type = (MessageType) Convert.ToInt32(reader["type"])
            };

            // A SQL NULL arrives as DBNull.Value, which passes the null check but becomes null
            // through the as Guid? conversion.
            var id = reader["related_message_id"];
            if (id != null)
            {
                d.RelatedMessageId = id as Guid?;
            }
            return d;
        }

        public void Dispose()
        {
            // Only the command is released; the connection stays open and belongs to the caller.
            _command.Dispose();
        }
    }
}
