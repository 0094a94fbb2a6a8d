/*
 * Schema version 20260826 step that replaces the ix_message_person_person index with ten indexes
 * over message_person, chat_members, messages, message_relations and chats. Each CREATE uses IF
 * NOT EXISTS and the DROP uses IF EXISTS, so rerunning the batch changes nothing further. All
 * statements go in one command with a 600-second timeout, which allows for index builds on large
 * tables.
 */
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    public class S20260826_MessagesIndexes : DatabaseUpdateScript
    {
        private const string COMMAND =
        "\r\n" +
        "DROP INDEX IF EXISTS ix_message_person_person;\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_message_person_chat_date ON message_person (chat_id, person_id, date);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_message_person_person_date ON message_person (person_id, date);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_message_person_person_isSent_date_mark ON message_person (person_id, isSent, date, mark_as_unread);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_chat_members_person_deleted_viewer ON chat_members (person_id, is_deleted, is_viewer_only);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_chat_members_chat_date ON chat_members (chat_id, date_updated);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_messages_date_server ON messages (date_time_server_utc);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_messages_type ON messages (type);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_message_relations_object_type ON message_relations (object_id, type);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_message_relations_message_type ON message_relations (message_id, type);\r\n" +
        "CREATE INDEX IF NOT EXISTS ix_chats_type ON chats (type);\r\n";

        public override int PragmaToVersion => 20260826;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(COMMAND, connection))
            {
                command.CommandTimeout = 600;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
