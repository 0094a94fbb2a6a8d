/*
 * Schema version 20261016 step that creates three partial indexes for chat queries. It then
 * removes the last_message_id column from chats together with its foreign key and index. The index
 * batch runs first. Its CREATE INDEX statements have no IF NOT EXISTS, so they expect the indexes
 * to be absent, while the drops use IF EXISTS.
 */
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Core.Messages;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    class S20261016_LastMessageColumnDelete : DatabaseUpdateScript
    {
        public const string COMMAND_ALTER_TABLE =
@"ALTER TABLE chats DROP CONSTRAINT IF EXISTS fk_chats_last_message; DROP INDEX IF EXISTS indx_chats_last_message; ALTER TABLE chats DROP COLUMN IF EXISTS last_message_id;";

        /// <summary>
        /// This is an instance field rather than a const because part of the text comes from a
        /// method call. MessageTypeHelper builds the WHERE condition for the "type" column, which
        /// limits the first index to the message types it returns.
        /// </summary>
        public string COMMAND_INDEX = @"CREATE INDEX indx_messages_chat_last_type ON messages (chat_id, date_time_server_utc DESC)   WHERE " + MessageTypeHelper.GetTypesForLastMessageInChat("type") +
            @"; CREATE INDEX indx_chat_members_person ON chat_members (person_id) WHERE is_deleted = false AND is_viewer_only IS DISTINCT FROM true; CREATE INDEX indx_message_person_unread ON message_person (chat_id, person_id) WHERE mark_as_unread = true;";

        public override int PragmaToVersion => 20261016;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(COMMAND_INDEX, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
            using (var command = new NpgsqlCommand(COMMAND_ALTER_TABLE, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
