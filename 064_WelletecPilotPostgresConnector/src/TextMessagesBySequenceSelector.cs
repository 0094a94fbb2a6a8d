/*
 * Pages through the messages table by its sequence column. It returns rows with sequence above one
 * bound and up to another, limited to the types MessageTypeHelper puts into its SQL condition,
 * sorted by sequence and cut at a row limit. The command text, type filter included, is built once
 * in the constructor. Each ExecuteAsync only rebinds the three parameters and reads every row
 * through MessageSelector.GetMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Lists the messages the search index loads (MessageTypeHelper) whose sequence lies in
    /// (fromExclusive, toInclusive], in sequence order, capped at maxCount rows.
    /// </summary>
    public class TextMessagesBySequenceSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramFrom;
        private readonly NpgsqlParameter _paramTo;
        private readonly NpgsqlParameter _paramLimit;

        public TextMessagesBySequenceSelector(NpgsqlConnection connection)
        {
            // The type condition is spliced into the text here, at construction, so a later change
            // in what MessageTypeHelper returns reaches only selectors made after it.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
                              "from messages where sequence > @from and sequence <= @to and " +
                              MessageTypeHelper.GetTypesToLoadInSearchSqlRequest("type") +
                              " order by sequence limit @limit"
            };
            _paramFrom = new NpgsqlParameter { ParameterName = "@from", DbType = DbType.Int64 };
            _paramTo = new NpgsqlParameter { ParameterName = "@to", DbType = DbType.Int64 };
            _paramLimit = new NpgsqlParameter { ParameterName = "@limit", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramFrom);
            _command.Parameters.Add(_paramTo);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// Example: fromExclusive 100, toInclusive 200 and maxCount 50 return at most the 50
        /// lowest-sequence matching rows among sequences 101 to 200; an empty or inverted range
        /// yields an empty list.
        /// </summary>
        public async Task<IReadOnlyList<DMessage>> ExecuteAsync(long fromExclusive, long toInclusive, int maxCount)
        {
            _paramFrom.Value = fromExclusive;
            _paramTo.Value = toInclusive;
            _paramLimit.Value = maxCount;

            var result = new List<DMessage>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                    result.Add(MessageSelector.GetMessage(reader));
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
