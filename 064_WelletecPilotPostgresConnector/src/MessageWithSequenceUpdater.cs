namespace Welletec.Pilot.PostgresConnector
{
    using System;
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;
    using Npgsql;
    using NpgsqlTypes;
    

    /// <summary>
    /// Inserts a message and assigns it the next sequence number.
    ///
    /// It uses the same INSERT body as
    /// <see cref="MessageUpdaterWithoutSequence"/> but wraps it with a
    /// <c>RETURNING sequence</c> clause, then a re-select for the conflict
    /// path.
    /// </summary>
    public class MessageWithSequenceUpdater : MessageUpdaterBase
    {
        /// <summary>
        /// The next sequence is the highest non-NULL sequence plus one. An empty table or only
        /// NULLs gives 1, and a maximum of 41 gives 42. A conflicting id inserts nothing, so the
        /// fallback branch returns the existing row's sequence, giving one row either way.
        /// The transaction-level advisory lock, taken in a statement of its own, makes a second
        /// connection wait until the first commits, so the maximum it then reads includes that row.
        /// </summary>
        private const string COMMAND = @"
        DO $$ BEGIN PERFORM pg_advisory_xact_lock(77788889998); END $$;
        WITH ins AS (
            INSERT INTO messages (
                id, data, creator_id, date_time_server_utc, date_time_local_utc,
                chat_id, related_message_id, type, sequence)
            SELECT
                @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal,
                @chatId, @relatedMessageId, @type,
                (SELECT COALESCE(MAX(sequence), 0) + 1
                   FROM messages
                  WHERE sequence IS NOT NULL)
            ON CONFLICT (id) DO NOTHING
            RETURNING sequence
        )
        SELECT sequence FROM ins
        UNION ALL
        SELECT sequence FROM messages
         WHERE id = @id
           AND NOT EXISTS (SELECT 1 FROM ins)
        LIMIT 1;";

        public MessageWithSequenceUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        /// <summary>
        /// Inserts the message and returns its (new) sequence number. On
        /// conflict the existing row's sequence is returned, or 0 if that row has none.
        /// </summary>
        public async Task<long> UpdateAsync(DMessage obj)
        {
            BindParameters(obj);
            // An existing row with a NULL sequence yields DBNull here, which has no number.
            var sequence = await _command.ExecuteScalarAsync();
            return sequence is DBNull ? 0 : Convert.ToInt64(sequence);
        }
    }
}
