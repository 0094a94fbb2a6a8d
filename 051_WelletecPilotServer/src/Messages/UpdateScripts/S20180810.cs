/*
 * Update script that brings the messages database to version 20180810. It first creates the chats
 * table, then runs the shared Core script's PreUpdate on the messages connection, and then creates
 * the message_person table and its indexes.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    public class S20180810 : DatabaseUpdateScript
    {
        public const int MESSAGES_START_VERSION = 20180810;

        public override int PragmaToVersion => MESSAGES_START_VERSION;

        /// <summary>
        /// message_person holds one row per message and person, which the composite primary key
        /// enforces. Its foreign keys need the chats and messages tables to exist.
        /// </summary>
        private const string CREATE_TABLES_SCRIPT = @"
    CREATE TABLE IF NOT EXISTS [message_person] (
      [chat_id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [fk_message_person_chats] REFERENCES [chats]([id]),
      [message_id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [fk_message_person_messages] REFERENCES [messages]([id]),
      [person_id] INT NOT NULL,
      [isSent] BOOL NOT NULL DEFAULT 0,
      [mark_as_unread] BOOL NOT NULL DEFAULT 0, 
      CONSTRAINT [] PRIMARY KEY ([message_id], [person_id]));

    CREATE INDEX  IF NOT EXISTS [ix_message_person_chat] ON [message_person] ([chat_id], [person_id], [mark_as_unread]);    

    CREATE INDEX  IF NOT EXISTS [ix_message_person_person] ON [message_person] ([person_id], [isSent]);
    ";

        private const string CREATE_CHATS_TABLE = @"
    CREATE TABLE IF NOT EXISTS [chats] (
      [id] UNIQUEIDENTIFIER PRIMARY KEY, 
      [name] [NVARCHAR(150)],
      [description] [NVARCHAR(150)],
      [creator_id] INT NOT NULL,
      [type] TINYINT NOT NULL,
      [creation_date_utc] DATETIME
      );
";

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // The chats table is created first because message_person references it.
            using (var command = new SQLiteCommand(CREATE_CHATS_TABLE, messagesConnection))
            {
                command.CommandType = System.Data.CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
            // PreUpdate runs before message_person is created; every statement uses IF NOT EXISTS,
            // so running the script again does not fail on objects that already exist.
            Welletec.Pilot.Core.UpdateScripts.S20180810.PreUpdate(messagesConnection);
            using (var command = new SQLiteCommand(CREATE_TABLES_SCRIPT, messagesConnection))
            {
                command.CommandType = System.Data.CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
