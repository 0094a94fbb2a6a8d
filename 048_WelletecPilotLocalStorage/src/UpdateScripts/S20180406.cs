/*
 * Migration step for version 20180406 that builds the last_object_changeset table, which maps each
 * object id to one changeset id. It creates the table if missing. For each stored object id, it
 * finds a changeset through MaxChangesetByObjectIdSelector and records it through
 * LastObjectChangesetUpdater.
 */
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20180406 : UpdateDatabaseScript
    {
        /// <summary>
        /// IF NOT EXISTS lets this run where the table already exists. The object_id primary key
        /// allows one row per object, and the foreign key points at changeset_list from the
        /// 20171124 step.
        /// </summary>
        public const string CREATE_TABLES_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [last_object_changeset] ( 
    [object_id] GUID PRIMARY KEY,
    [changeset_id] INTEGER,
    CONSTRAINT fk_last_object_changeset_changesets
      FOREIGN KEY (changeset_id)
      REFERENCES changeset_list(id)
      ON DELETE CASCADE
);

PRAGMA foreing_keys = ON;
";

        public override long Version => 20180406;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(
                    CREATE_TABLES_SCRIPT,
                    connection) { CommandType = CommandType.Text })
            {
                command.ExecuteNonQuery();
            }

            using (var lastChangesetUpdater = new LastObjectChangesetUpdater(connection))
            using (var maxChangesetSelector = new MaxChangesetByObjectIdSelector(connection))
            using (var idsSelector = new ObjectsAllGuidsSelector(connection))
            {
                // All ids are loaded in full before any row is written.
                var ids = idsSelector.SelectAsync().GetAwaiter().GetResult();
                foreach (var id in ids)
                {
                    var changesetId = maxChangesetSelector.Select(id);
                    lastChangesetUpdater.Update(changesetId, id, false);
                }
            }
        }
    }
}
