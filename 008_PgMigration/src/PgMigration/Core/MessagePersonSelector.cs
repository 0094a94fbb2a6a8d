/*
 * Reads the SQLite message_person table into MigrationMessagePerson rows. Each row pairs a message
 * with a person and carries its sent flag, unread flag and date. Select fetches every row in one
 * pass by column ordinal and returns the full list. Dispose frees the command.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using System.Linq;
using Welletec.Pilot.Server.Messages;

namespace PgMigration.Core
{
    /// <summary>
    /// Plain holder for one message_person row, including the chat the message belongs to.
    /// </summary>
    internal class MigrationMessagePerson
    {
        public Guid ChatId { get; set; }

        public Guid MessageId { get; set; }

        public int PersonId { get; set; }

        public bool IsSent { get; set; }

        public bool MarkAsUnread { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Selects message person data
    /// </summary>
    internal class MessagePersonSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public MessagePersonSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"select  chat_id, 
                                        message_id, 
                                        person_id, 
                                        isSent, 
                                        mark_as_unread,
                                        date
                                from    message_person"
            };
        }

        /// <summary>
        /// Select data
        /// </summary>
        public List<MigrationMessagePerson> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<MigrationMessagePerson>();
                while (reader.Read())
                {
                    // Values are read by position, so the select list order (chat_id, message_id,
                    // person_id, isSent, mark_as_unread, date) must match these ordinals.
                    // Reordering the query would put values into the wrong properties or make a
                    // typed getter throw.
                    var data = new MigrationMessagePerson
                    {
                        ChatId = reader.GetGuid(0),
                        MessageId = reader.GetGuid(1),
                        PersonId = reader.GetInt32(2),
                        IsSent = reader.GetBoolean(3),
                        MarkAsUnread = reader.GetBoolean(4),
                        Date = reader.GetDateTime(5)
                    };
                    result.Add(data);
                }
                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
