/*
 * Pages through the text messages that pass the MessageTypeHelper type filter, and separately
 * counts how many such messages exist. The counting class and the paging class build their WHERE
 * clause from the same MessageTypeHelper call, so the total covers the same rows the paging walks
 * through. Each class holds one command bound to the caller's connection, and Dispose releases it.
 * The selector reuses its parameter objects, so its calls need to run one after another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Ищет текстовые сообщения среди всех, не включая related (редактированные)
    /// </summary>
    public class AllTextMessagesWithoutRelatedSelector
        : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramLimit;
        private readonly NpgsqlParameter _paramOffset;

        public AllTextMessagesWithoutRelatedSelector(NpgsqlConnection connection)
        {
            // Ordering by date_time_server_utc gives LIMIT/OFFSET a fixed sequence to page over.
            // For example, limit 100 with offset 200 returns the 201st to 300th matching messages
            // in server-time order. The helper's output is wrapped in parentheses so its
            // conditions stay grouped.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText =
                    "SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
                    "FROM messages " +
                    @"WHERE (" + MessageTypeHelper.GetTextTypesWithoutEdit("messages.type") + ") " +
                    "ORDER BY date_time_server_utc " +
                    "LIMIT @limit OFFSET @offset"
            };

            _paramLimit = new NpgsqlParameter
            {
                DbType = DbType.Int64,
                ParameterName = "@limit"
            };

            _paramOffset = new NpgsqlParameter
            {
                DbType = DbType.Int64,
                ParameterName = "@offset"
            };

            _command.Parameters.Add(_paramOffset);
            _command.Parameters.Add(_paramLimit);
        }

        public async Task<List<DMessage>> SelectAsync(long limit, long offset, System.Threading.CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;
            using var reader = await _command.ExecuteReaderAsync();
            var result = new List<DMessage>();
            while (await reader.ReadAsync())
            {
                // Cancellation is checked after each row is read, so a cancelled call throws and
                // drops the rows gathered so far.
                ct.ThrowIfCancellationRequested();
                var message = GetMessage(reader);
                result.Add(message);
            }

            return result;
        }

        private static DMessage GetMessage(NpgsqlDataReader reader)
        {
            var message = new DMessage();
            message.Id = (System.Guid)reader["id"];
            message.Data = reader["data"] as byte[];
            message.CreatorId = (int)(reader["creator_id"]);
            message.ServerDate = (System.DateTime?)reader["date_time_server_utc"];
            message.LocalDate = (System.DateTime)reader["date_time_local_utc"];
            message.ChatId = (System.Guid)reader["chat_id"];
            // Convert.ToInt32 accepts whatever integer width the type column is stored as, before
            // the value is cast to MessageType.
            message.Type = (MessageType)System.Convert.ToInt32(reader["type"]);
            var relatedMessageId = reader["related_message_id"];
            if (relatedMessageId is not null)
            {
                // A NULL column arrives as DBNull, which the as-cast turns into null, so
                // RelatedMessageId stays null when no related message is set.
                message.RelatedMessageId = relatedMessageId as System.Guid?;
            }

            return message;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Считает, сколько всего текстовых сообщений, не включая редактированные, нужно будет обработать
    /// </summary>
    public class AllTextMessagesCountSelector
        : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public AllTextMessagesCountSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = $"select count(*) from messages " +
                              $"WHERE ({MessageTypeHelper.GetTextTypesWithoutEdit("messages.type")}) "
            };
        }

        public async Task<long> SelectAsync()
        {
            using var reader = await _command.ExecuteReaderAsync();
            await reader.ReadAsync();
            // count(*) yields a bigint in PostgreSQL, so the single result row is read with
            // GetInt64.
            return reader.GetInt64(0);
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
