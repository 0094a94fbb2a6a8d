/*
 * Keeps per-person message rows in message_person up to date on a connection the caller supplies:
 * mention flags, the isSent flag, and removal of rows. Each class prepares its command and
 * parameter objects once and swaps only the parameter values per call, so a call must complete
 * before the same instance is used again. Marking a single message read deletes its row, while the
 * bulk update removes rows older than a cutoff unless they are marked unread and flags the
 * remaining ones as sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    internal class MessagePersonMentionUpdater : IDisposable
    {
        private readonly SQLiteCommand _resetCommand;
        private readonly SQLiteCommand _setCommand;
        private readonly SQLiteParameter _paramResetMessageId;
        private readonly SQLiteParameter _paramMessageId;
        private readonly SQLiteParameter _paramPersonId;

        public MessagePersonMentionUpdater(SQLiteConnection connection)
        {
            _resetCommand = new SQLiteCommand(connection)
            {
                CommandText = "UPDATE [message_person] SET [is_mention] = 0 WHERE [message_id] = @messageId"
            };
            _setCommand = new SQLiteCommand(connection)
            {
                CommandText = "UPDATE [message_person] SET [is_mention] = 1 WHERE [message_id] = @messageId AND [person_id] = @personId"
            };

            // Each command gets its own parameter object for the message id, and both are set to
            // the same value on each call.
            _paramResetMessageId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@messageId"
            };
            _paramMessageId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@messageId"
            };
            _paramPersonId = new SQLiteParameter(DbType.Int32)
            {
                ParameterName = "@personId"
            };
            _resetCommand.Parameters.Add(_paramResetMessageId);
            _setCommand.Parameters.Add(_paramMessageId);
            _setCommand.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// Mentions are rewritten, not merged: every person's flag on the message is cleared first,
        /// then set for each listed id. An empty list therefore leaves no mentions, a duplicate id
        /// just repeats the same update, and an id with no message_person row changes nothing
        /// because UPDATE adds no rows. A null list throws inside the foreach after the reset has
        /// already run.
        /// </summary>
        public async Task ExecuteAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
        {
            _paramResetMessageId.Value = messageId;
            await _resetCommand.ExecuteNonQueryAsync();
            _paramMessageId.Value = messageId;
            foreach (int personId in mentionedPersonIds)
            {
                _paramPersonId.Value = personId;
                await _setCommand.ExecuteNonQueryAsync();
            }
        }

        public void Dispose()
        {
            _resetCommand.Dispose();
            _setCommand.Dispose();
        }
    }

    internal class MessageIsSentStatusUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramMessageId;

        public MessageIsSentStatusUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                //isSent :      1 - Processed by personal client
                //              0 - Not processed by personal client
                CommandText = $"update [message_person] set isSent = 1 where [message_id] = @messageId and [person_id] = @personId"
            };

            _paramPersonId = new SQLiteParameter(DbType.Int32)
            {
                ParameterName = "@personId"
            };
            _paramMessageId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@messageId"
            };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
        }

        /// <summary>
        /// Only the one row for this message and person changes; if that row is missing, the update
        /// affects nothing and raises no error.
        /// </summary>
        public async Task ExecuteAsync(int personId, Guid messageId)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class MessageAllIsSentStatusUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramDateTo;
        public MessageAllIsSentStatusUpdater(SQLiteConnection connection)
        {
            // The delete runs first, so the update touches only the rows that were kept, i.e. ones
            // whose mark_as_unread is not 0. Both statements compare dates strictly: for a cutoff
            // of 12:00, rows at 11:59 are handled and a row at exactly 12:00 is left alone.
            _command = new SQLiteCommand(connection)
            {
                CommandText = $"delete from [message_person] where [person_id] = @personId and [date] < @dateTo and [mark_as_unread] = 0; update [message_person] set isSent = 1 where [person_id] = @personId and [date] < @dateTo and isSent = 0;"
            };
            _paramPersonId = new SQLiteParameter(DbType.Int32)
            {
                ParameterName = "@personId"
            };
            _command.Parameters.Add(_paramPersonId);
            _paramDateTo = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };
            _command.Parameters.Add(_paramDateTo);
        }

        /// <summary>
        /// Both statements run in this one ExecuteNonQueryAsync call and share the two parameters.
        /// </summary>
        public async Task ExecuteAsync(int personId, DateTime dateTimeTo)
        {
            _paramDateTo.Value = dateTimeTo;
            _paramPersonId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    internal class MessageIsReadStatusUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramMessageId;

        public MessageIsReadStatusUpdater(SQLiteConnection connection)
        {
            // A read is recorded by deleting the person's row, so the message no longer shows up
            // in queries that join on message_person.
            _command = new SQLiteCommand(connection)
            {
                CommandText = $"delete from [message_person] where [message_id] = @messageId and [person_id] = @personId"
            };

            _paramPersonId = new SQLiteParameter(DbType.Int32)
            {
                ParameterName = "@personId"
            };
            _paramMessageId = new SQLiteParameter(DbType.Guid)
            {
                ParameterName = "@messageId"
            };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task ExecuteAsync(int personId, Guid messageId)
        {
            _paramPersonId.Value = personId;
            _paramMessageId.Value = messageId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
