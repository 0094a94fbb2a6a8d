/*
 * Reads every row of the SQLite messages table into DMessage objects. Select passes each row to
 * MessageSelector.GetMessage, then sets the message id from the id column. The whole list is
 * returned once the reader has finished.
 */
using System.Data.SQLite;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Messages;

namespace PgMigration.Core
{
    /// <summary>
    /// Selects messages
    /// </summary>
    internal class MessagesSelector : System.IDisposable
    {
        private readonly SQLiteCommand _command;

        public MessagesSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"select	id, 
                                        data, 
                                        creator_id,
                                        date_time_server_utc,
                                        date_time_local_utc,
                                        chat_id,
                                        related_message_id,
                                        type
                                from    [messages]"
            };
        }

        /// <summary>
        /// Select data
        /// </summary>
        public List<DMessage> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<DMessage>();
                while (reader.Read())
                {
                    // GetMessage builds the message from the current row. The id is assigned
                    // afterwards by name, so it always comes from this query's id column.
                    var message = MessageSelector.GetMessage(reader);
                    message.Id = (System.Guid)reader["id"];
                    result.Add(message);
                }
                return result;
            }
        }

        public void Dispose()
        {
            // Only the command is released; the connection stays with its owner.
            _command.Dispose();
        }
    }
}
