/*
 * Rebuilds the objects table so last_change is NOT NULL with DEFAULT 0, then turns existing -1
 * values into 0. SQLite cannot change a column default in place. So the batch parks subscriptions
 * and history_items in temporary tables and drops them. It then renames objects, creates the new
 * table and copies its rows. Finally it recreates the two dependent tables and their indexes and
 * copies their rows back. IsDefaultZeroAsync checks the current default first, so an already
 * rebuilt database is skipped.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260417_LastChange0 : DatabaseUpdateScript
    {
        /// <summary>
        /// The batch runs inside one savepoint released at the end. subscriptions and history_items
        /// reference objects, so they are dropped before the rename and recreated afterwards
        /// against the new table. legacy_alter_table ON keeps RENAME from rewriting references
        /// elsewhere in the schema.
        /// </summary>
        public const string COMMAND = @"
SAVEPOINT alter_objects_with_deps;

CREATE TABLE temp_subscriptions AS SELECT * FROM subscriptions;
CREATE TABLE temp_history_items AS SELECT * FROM history_items;

DROP TABLE subscriptions;
DROP TABLE history_items;

PRAGMA legacy_alter_table = ON;
DROP INDEX IF EXISTS idx_objects_id_last_change;

ALTER TABLE objects RENAME TO _sqliteexpert_temp_table_1;
CREATE TABLE objects (id GUID PRIMARY KEY, data BLOB, last_change INTEGER NOT NULL DEFAULT 0);
INSERT INTO objects (id, data, last_change)
    SELECT id, data, last_change FROM _sqliteexpert_temp_table_1;
DROP TABLE IF EXISTS _sqliteexpert_temp_table_1;
CREATE INDEX idx_objects_id_last_change ON objects (id, last_change);

CREATE TABLE subscriptions (
    obj_id    GUID NOT NULL REFERENCES objects (id),
    person_id INT  NOT NULL REFERENCES people (id),
    PRIMARY KEY (obj_id, person_id)
);
INSERT INTO subscriptions (obj_id, person_id) SELECT obj_id, person_id FROM temp_subscriptions;
DROP TABLE temp_subscriptions;

CREATE TABLE history_items (
    id             UNIQUEIDENTIFIER PRIMARY KEY NOT NULL UNIQUE,
    object_id      UNIQUEIDENTIFIER NOT NULL REFERENCES objects (id),
    reason         TEXT,
    creator_id     INT              NOT NULL REFERENCES people (id),
    created        DATETIME         NOT NULL,
    object         BLOB             NOT NULL,
    due_to_person  integer
);
CREATE INDEX idx_history_object ON history_items (object_id);
CREATE INDEX idx_history_creator ON history_items (creator_id);

INSERT INTO history_items ( id, object_id, reason, creator_id, created, object, due_to_person )
SELECT id, object_id, reason, creator_id, created, object, due_to_person from temp_history_items;
DROP TABLE temp_history_items;

PRAGMA foreign_keys = ON;

RELEASE alter_objects_with_deps;";

        /// <summary>
        /// Runs after the rebuild, so rows that held -1 take the new default 0.
        /// </summary>
        public const string UPDATE_COMMAND = "update objects set last_change = 0 where last_change = -1";

        public override int PragmaToVersion => 20260417;


        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // True means last_change already defaults to 0, so the rebuild is skipped.
            var needChange = await IsDefaultZeroAsync(connection);
            if (needChange)
                return;
            using (var changeDefaultCommand = new SQLiteCommand(COMMAND, connection))
            {
                // 600 seconds, since the batch copies every row of objects and history_items.
                changeDefaultCommand.CommandTimeout = 600;
                await changeDefaultCommand.ExecuteNonQueryAsync();
            }
            using (var updateCommand = new SQLiteCommand(UPDATE_COMMAND, connection))
            {
                updateCommand.CommandTimeout = 600;
                await updateCommand.ExecuteNonQueryAsync();
            }

        }

        private async Task<bool> IsDefaultZeroAsync(SQLiteConnection connection)
        {
            using (var cmd = new SQLiteCommand("PRAGMA table_info(objects)", connection))
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    string name = reader.GetString(1);
                    object dflt = reader.GetValue(4);
                    if (name == "last_change")
                    {
                        // A column without a default yields DBNull, whose text is empty, so it
                        // does not count as zero. A missing last_change column also returns false.
                        bool hasDefaultZero = dflt != null && dflt.ToString() == "0";
                        return hasDefaultZero;
                    }
                }
                return false;
            }
        }
    }
}
