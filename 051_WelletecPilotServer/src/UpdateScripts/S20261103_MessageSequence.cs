/*
 * Migrates the messages database to version 20261103. It adds a sequence column to messages,
 * numbers the rows whose type is an indexing type as 1, 2, 3 and so on in rowid order, and creates
 * a unique index on sequence and a composite index on type and sequence. The migration is skipped
 * when the column already exists. GetMessage separately maps a data reader row onto a DMessage.
 */
using Welletec.Pilot.Core.Messages;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Добавляет в messages поле sequence и уникальный индекс по нему.
    /// </summary>
    class S20261103_MessageSequence : DatabaseUpdateScript
    {
        public override int PragmaToVersion { get { return 20261103; } }

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // ALTER TABLE ADD COLUMN fails if the column already exists, so this check makes a
            // repeated run return without changes.
            if (await ColumnExistsAsync(messagesConnection, "messages", "sequence"))
                return;

            using (var cmd = messagesConnection.CreateCommand())
            {
                cmd.CommandText = BuildCommand();
                // CommandTimeout is given in seconds. The whole batch scans and updates the full
                // table in one command.
                cmd.CommandTimeout = 1200;
                await cmd.ExecuteNonQueryAsync();
            }
        }

        private static string BuildCommand()
        {
            // Type values are written as invariant-culture integers so the IN list holds plain
            // digits; for example, types 1 and 5 produce "1, 5".
            var types = MessageTypeHelper.IndexingTypes
                .Select(t => ((int)t).ToString(System.Globalization.CultureInfo.InvariantCulture))
                .ToList();
            var typesCsv = string.Join(", ", types);

            // The temporary table maps each matching rowid to its ROW_NUMBER. For example,
            // indexing rows at rowids 4, 7 and 9 get sequence values 1, 2 and 3, while all other
            // rows keep NULL. The partial unique index skips NULL rows, so any number of
            // non-indexing messages can share a NULL sequence.
            return $@"
                ALTER TABLE messages ADD COLUMN sequence INTEGER;

                CREATE TEMP TABLE _seq_map (
                    r  INTEGER PRIMARY KEY,
                    rn INTEGER NOT NULL
                );

                INSERT INTO _seq_map (r, rn)
                SELECT rowid, ROW_NUMBER() OVER (ORDER BY rowid)
                FROM messages
                WHERE type IN ({typesCsv});

                UPDATE messages
                   SET sequence = (SELECT rn FROM _seq_map WHERE _seq_map.r = messages.rowid)
                 WHERE type IN ({typesCsv});

                DROP TABLE _seq_map;

                CREATE UNIQUE INDEX ux_messages_sequence
                    ON messages(sequence)
                    WHERE sequence IS NOT NULL;

                CREATE INDEX idx_messages_type_sequence
                    ON messages (type, sequence);
                                ";
        }

        private static async Task<bool> ColumnExistsAsync(SQLiteConnection connection, string table, string column)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(" + table + ");";
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Reads columns by name; Id is not set from the reader. Type is read through
        /// Convert.ToInt32, so it converts whatever integer width the column was stored as.
        /// </summary>
        public static DMessage GetMessage(DbDataReader reader)
        {
            var result = new DMessage
            {
                Data = reader["data"] as byte[],
                CreatorId = (int)reader["creator_id"],
                ServerDate = (DateTime)reader["date_time_server_utc"],
                LocalDate = (DateTime)reader["date_time_local_utc"],
                ChatId = (Guid)reader["chat_id"],
                Type = (MessageType)Convert.ToInt32(reader["type"])
            };

            // A SQL NULL arrives as DBNull, and "as Guid?" turns it into null, so RelatedMessageId
            // ends up null for such rows.
            var messageId = reader["related_message_id"];
            if (messageId != null)
                result.RelatedMessageId = messageId as Guid?;

            return result;
        }
        
    }
}
