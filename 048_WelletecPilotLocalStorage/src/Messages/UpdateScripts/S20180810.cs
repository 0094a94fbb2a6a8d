using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.LocalStorage.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    /// <summary>
    /// First schema of the client's messages database: the chats the person sees (each chat's info
    /// as protobuf bytes, with its name, kind and the server date of its last message to select
    /// by, and its unread counters), then the chat members, messages and chat relations as the server's messages database
    /// has them (Core's S20180810).
    /// </summary>
    class S20180810 : UpdateDatabaseScript
    {
        public override long Version => 20180810;

        private const string CREATE_CHATS_TABLE = @"
        CREATE TABLE IF NOT EXISTS [chats] (
          [id] UNIQUEIDENTIFIER PRIMARY KEY,
          [data] BLOB NOT NULL,
          [name] NVARCHAR,
          [type] TINYINT NOT NULL,
          [last_message_date_server_utc] DATETIME,
          [unread_count] INT NOT NULL DEFAULT 0,
          [unread_mentions] INT NOT NULL DEFAULT 0);

        CREATE INDEX IF NOT EXISTS [indx_chats_last_message] ON [chats] ([last_message_date_server_utc] DESC);";

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(CREATE_CHATS_TABLE, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
            Welletec.Pilot.Core.UpdateScripts.S20180810.PreUpdate(connection);
        }
    }
}
