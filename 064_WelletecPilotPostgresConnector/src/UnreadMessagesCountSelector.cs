/*
 * Runs one aggregate query over message_person for a chat and a person. It counts the rows still
 * marked unread and, with a FILTER clause, those among them flagged as a mention, so both numbers
 * come from a single pass. The command and its two parameters are made once and rebound on every
 * SelectAsync.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Counts a person's unread messages in one chat, and how many of them mention the person.
    /// </summary>
    public class UnreadMessagesCountSelector : IDisposable
    {
        private const string COMMAND =
            "select count(1) as unread_count, count(1) filter (where is_mention = true) as mentions_count " +
            "from message_person where chat_id = @chatId and person_id = @personId and mark_as_unread = true";

        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;

        public UnreadMessagesCountSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task<(int UnreadCount, int UnreadMentionCount)> SelectAsync(Guid chatId, int personId)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                // An aggregate without GROUP BY always yields one row.
                await reader.ReadAsync();
                // PostgreSQL's count returns bigint, which Convert.ToInt32 narrows and which
                // throws OverflowException above int.MaxValue; with no matching rows both columns
                // are 0, not null.
                return (Convert.ToInt32(reader["unread_count"]), Convert.ToInt32(reader["mentions_count"]));
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
