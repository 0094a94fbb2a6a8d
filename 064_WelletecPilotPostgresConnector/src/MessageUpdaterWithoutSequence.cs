namespace Welletec.Pilot.PostgresConnector
{
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;
    using Npgsql;
    using NpgsqlTypes;
    

    /// <summary>
    /// Inserts a message without computing or assigning a sequence
    /// number. Messages persisted through this path stay with
    /// <c>sequence = NULL</c>.
    ///
    /// <see cref="MessageWithSequenceUpdater"/> assigns the sequence as
    /// part of the same INSERT.
    /// </summary>
    public class MessageUpdaterWithoutSequence : MessageUpdaterBase
    {
        /// <summary>
        /// ON CONFLICT DO NOTHING means resending an existing id keeps the first stored content.
        /// Nothing is updated and no error is raised.
        /// </summary>
        private const string COMMAND = @"
        INSERT INTO messages (
            id, data, creator_id, date_time_server_utc, date_time_local_utc,
            chat_id, related_message_id, type)
        SELECT
            @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal,
            @chatId, @relatedMessageId, @type
        ON CONFLICT (id) DO NOTHING;";

        public MessageUpdaterWithoutSequence(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        public Task UpdateAsync(DMessage obj)
        {
            BindParameters(obj);
            // Returned without await, so a database error surfaces when the caller awaits the
            // task.
            return _command.ExecuteNonQueryAsync();
        }
    }
}
