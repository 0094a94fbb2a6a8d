/*
 * A database update step that creates the chats table in the messages database, then the
 * message_person table with its two indexes. Each statement uses IF NOT EXISTS, so existing tables
 * and indexes are left as they are. A run on a database that already has them changes nothing
 * through these scripts.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    public class S20180810 : DatabaseUpdateScript
    {
        public const int MESSAGES_START_VERSION = 20180810;
        /// <summary>
        /// The primary key allows one row per person per message. The chat index covers lookups by
        /// chat and person together with the unread mark, and the person index covers lookups by
        /// person and sent state.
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
        /// <summary>
        /// Reports MESSAGES_START_VERSION as the version this script brings the database to.
        /// </summary>
        public override int PragmaToVersion => MESSAGES_START_VERSION;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var command = new SQLiteCommand(CREATE_CHATS_TABLE, messagesConnection) { CommandType = System.Data.CommandType.Text })
                await command.ExecuteNonQueryAsync();
            // message_person references chats and messages, so it is created after the chats table
            // and after the shared pre-update step have run on the same connection.
            Welletec.Pilot.Core.UpdateScripts.S20180810.PreUpdate(messagesConnection);
            using (var command = new SQLiteCommand(CREATE_TABLES_SCRIPT, messagesConnection) { CommandType = System.Data.CommandType.Text })
                await command.ExecuteNonQueryAsync();
        }
    }
}
