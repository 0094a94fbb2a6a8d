/*
 * Creates the SQLite tables and indexes for chat members, messages and chat relations by running
 * one batch script on the given connection. Every table and index statement uses IF NOT EXISTS, so
 * running PreUpdate again leaves existing tables and indexes as they are.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    #region

    using System.Data;
    using System.Data.SQLite;

    #endregion

    public static class S20180810
    {
        /// <summary>
        /// chat_members is keyed on (chat_id, person_id) and relations on (object_id, chat_id), so
        /// a person appears once per chat and an object is linked once per chat. A message can
        /// point to another message through related_message_id, and indx_messages_chat orders a
        /// chat's messages by type and then by newest server time first.
        /// </summary>
        public const string CREATE_TABLES_SCRIPT =
            @"
CREATE TABLE IF NOT EXISTS [chat_members] (
  [chat_id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [fk_chat_members_chats] REFERENCES [chats]([Id]), 
  [person_id] INT NOT NULL, 
  [is_admin] BOOLEAN NOT NULL DEFAULT 0,
  [is_deleted] BOOLEAN NOT NULL DEFAULT 0,
  [is_notifiable] BOOLEAN NOT NULL DEFAULT 1,
  [date_updated] DATETIME,
  CONSTRAINT [] PRIMARY KEY ([chat_id], [person_id]));

CREATE INDEX IF NOT EXISTS [idx_chat_members] ON [chat_members] ([chat_id]);
CREATE INDEX IF NOT EXISTS [idx_chat_member_updated] ON [chat_members] ([date_updated]);
CREATE INDEX IF NOT EXISTS [idx_chat_member_person] ON [chat_members] ([person_id], [is_deleted]);

CREATE TABLE IF NOT EXISTS [messages] (
  [id] UNIQUEIDENTIFIER PRIMARY KEY , 
  [data] BLOB, 
  [creator_id] INT NOT NULL, 
  [date_time_server_utc] DATETIME, 
  [date_time_local_utc] DATETIME NOT NULL, 
  [chat_id] uniQUEIDENTIFIER NOT NULL CONSTRAINT [fk_messages_chats] REFERENCES [chats]([Id]), 
  [related_message_id] UNIQUEIDENTIFIER CONSTRAINT [fk_related_messages] REFERENCES [messages]([id]), 
  [type] TINYINT NOT NULL );

CREATE INDEX IF NOT EXISTS [indx_messages_chat] ON [messages] ([chat_id], [type], [date_time_server_utc] DESC);
CREATE INDEX IF NOT EXISTS [indx_messages_related] ON [messages] ([related_message_id]);

CREATE TABLE IF NOT EXISTS [relations] (
  [object_id] UNIQUEIDENTIFIER NOT NULL, 
  [chat_id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [fk_relation_chat] REFERENCES [chats]([id]), 
  [type] TINYINT NOT NULL, 
  [message_id] UNIQUEIDENTIFIER CONSTRAINT [fk_relation_mesage] REFERENCES [messages]([id]),
  [is_deleted] BOOLEAN NOT NULL DEFAULT 0,  
  CONSTRAINT [] PRIMARY KEY ([object_id], [chat_id]));

CREATE INDEX IF NOT EXISTS [indx_relations_chat] ON [relations] ([chat_id], [is_deleted]);
CREATE INDEX IF NOT EXISTS [indx_relations_message] ON [relations] ([message_id]);

PRAGMA foreing_keys = ON;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(CREATE_TABLES_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                // ExecuteNonQuery runs every statement in the script in one call, and the using
                // block disposes the command afterwards.
                command.ExecuteNonQuery();
            }
        }
    }
}
