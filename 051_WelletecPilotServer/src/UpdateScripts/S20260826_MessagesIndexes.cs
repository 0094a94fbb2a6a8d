/*
 * Replaces one index on message_person in the messages database with composite indexes across
 * message_person, chat_members, messages, relations and chats. Only the messages connection is
 * used; the main connection argument is ignored. The DROP uses IF EXISTS and every CREATE uses IF
 * NOT EXISTS, so a repeat run leaves the schema as it is.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20260826_MessagesIndexes : DatabaseUpdateScript
    {
        /// <summary>
        /// ix_message_person_person is dropped. The new (person_id, date) index still starts with
        /// person_id, so lookups by person alone can use it.
        /// </summary>
        private const string COMMAND = @"
                            DROP INDEX IF EXISTS ix_message_person_person;

CREATE INDEX IF NOT EXISTS ix_message_person_chat_date ON message_person (chat_id, person_id, date);
CREATE INDEX IF NOT EXISTS ix_message_person_person_date ON message_person (person_id, date);
CREATE INDEX IF NOT EXISTS ix_message_person_person_isSent_date_mark ON message_person (person_id, isSent, date, mark_as_unread);

CREATE INDEX IF NOT EXISTS ix_chat_members_person_deleted_viewer ON chat_members (person_id, is_deleted, is_viewer_only);
CREATE INDEX IF NOT EXISTS ix_chat_members_chat_date ON chat_members (chat_id, date_updated);

CREATE INDEX IF NOT EXISTS ix_messages_date_server ON messages (date_time_server_utc);
CREATE INDEX IF NOT EXISTS ix_messages_type ON messages (type);

CREATE INDEX IF NOT EXISTS ix_relations_object_type ON relations (object_id, type);
CREATE INDEX IF NOT EXISTS ix_relations_message_type ON relations (message_id, type);

CREATE INDEX IF NOT EXISTS ix_chats_type ON chats (type);
        
";

        public override int PragmaToVersion => 20260826;


        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var command = new SQLiteCommand(COMMAND, messagesConnection))
            {
                command.CommandTimeout = 600;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
