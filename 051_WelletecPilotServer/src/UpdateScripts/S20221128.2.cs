/*
 * Rebuilds the message_person table in the messages database to add a required date column and to
 * re-key its person index on person, sent flag and date. The SQL renames the old table, creates
 * the new one, copies its rows with the current time as their date, drops the old copy and
 * recreates both indexes.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20221128 : DatabaseUpdateScript
    {
        /// <summary>
        /// Schema version that this script brings the database up to.
        /// </summary>
        public override int PragmaToVersion => 20221128;

        /// <summary>
        /// Foreign keys are switched off while the table is renamed and rebuilt, and switched back
        /// on after the savepoint is released. Because the new date column is NOT NULL, the INSERT
        /// must supply a value for every copied row, and DATETIME('now') gives them all the
        /// migration time.
        /// </summary>
        private const string ALTER_TABLE_SCRIPT =
@"PRAGMA foreign_keys = 'off';

SAVEPOINT [sqlite_expert_apply_design_transaction];

DROP INDEX [ix_message_person_chat];

DROP INDEX [ix_message_person_person];

ALTER TABLE [message_person] RENAME TO [sqliteexpert_temp_table_1];

CREATE TABLE [message_person](
  [chat_id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [fk_message_person_chats] REFERENCES [chats]([id]), 
  [message_id] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [fk_message_person_messages] REFERENCES [messages]([id]), 
  [person_id] INT NOT NULL, 
  [isSent] BOOL NOT NULL DEFAULT 0, 
  [mark_as_unread] BOOL NOT NULL DEFAULT 0, 
  [date] DATETIME NOT NULL , 
  PRIMARY KEY([message_id], [person_id]));

INSERT INTO [message_person]([rowid], [chat_id], [message_id], [person_id], [date], [mark_as_unread])
SELECT [rowid], [chat_id], [message_id], [person_id], DATETIME('now'), [mark_as_unread]
FROM [sqliteexpert_temp_table_1];

DROP TABLE IF EXISTS [sqliteexpert_temp_table_1];

CREATE INDEX [ix_message_person_chat]
ON [message_person](
  [chat_id], 
  [person_id], 
  [mark_as_unread]);

CREATE INDEX [ix_message_person_person]
ON [message_person](
  [person_id],
    [isSent],
  [date]);

RELEASE [sqlite_expert_apply_design_transaction];

PRAGMA foreign_keys = 'on';
";

        /// <summary>
        /// Only the messages connection is used. The main database connection is not touched by
        /// this script.
        /// </summary>
        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            using (var command = new SQLiteCommand(ALTER_TABLE_SCRIPT, messagesConnection))
            {
                command.CommandType = CommandType.Text;
                // The whole multi-statement script is sent in a single ExecuteNonQuery call, so
                // the savepoint opened in the SQL brackets all of its steps.
                await command.ExecuteNonQueryAsync();
            }
        }

    }
}
