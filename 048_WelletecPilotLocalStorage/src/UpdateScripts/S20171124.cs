/*
 * Migration step for version 20171124 that moves changesets into a pair of tables. PreUpdate
 * creates changeset_list, with one row per changeset holding its id and identity. It also creates
 * changeset_values, with one row per changed object id. It then reads changesets through
 * ChangesetSelectorOld and writes each one through the nested ChangesetUpdaterOld. Script holds
 * the drop of the changesets table.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20171124 : UpdateDatabaseScript
    {
        /// <summary>
        /// changeset_values is keyed by (id, object_id) and declares cascading delete and update to
        /// changeset_list. Plain CREATE TABLE fails if either table already exists.
        /// </summary>
        private const string CREATE_TABLES_SCRIPT = @"
CREATE TABLE [changeset_list] ( 
    [id] INTEGER PRIMARY KEY,
    [identity] GUID
);

CREATE TABLE [changeset_values] ( 
    [id] INTEGER,
    [object_id] GUID,  
    CONSTRAINT fk_changeset_list
      FOREIGN KEY (id)
      REFERENCES changeset_list(id)
      ON DELETE CASCADE
      ON UPDATE CASCADE 

    PRIMARY KEY (id, object_id)
);

CREATE INDEX [object_id_indx] ON [changeset_values]([object_id]);
CREATE INDEX [id_indx] ON [changeset_values]([id]);   

PRAGMA foreing_keys = ON;
";
        protected override string Script { get; } = @"
DROP TABLE IF EXISTS [changesets];
";
        public override long Version => 20171124;

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(
                    CREATE_TABLES_SCRIPT,
                    connection) {CommandType = CommandType.Text})
            {
                // The tables must exist before ChangesetUpdaterOld writes to them below.
                command.ExecuteNonQuery();
            }

            using (var selector = new ChangesetSelectorOld(connection))
            using (var updater = new ChangesetUpdaterOld(connection))
            {
                var changesets = selector.Select();
                // Each changeset is written with its list row first, then its value rows.
                foreach (var changeset in changesets)
                {
                    updater.Update(changeset);
                }
            }
        }

        [Obsolete]
        private class ChangesetUpdaterOld : IDisposable
        {
            private readonly SQLiteConnection _connection;
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramIdentity;
            private readonly SQLiteCommand _valueCommand;
            private readonly SQLiteParameter _paramObjId;
            private readonly SQLiteParameter _paramChangesetId;

            public ChangesetUpdaterOld(SQLiteConnection connection)
            {
                _connection = connection;

                _paramChangesetId = new SQLiteParameter("@id", DbType.Int64);
                _paramObjId = new SQLiteParameter("@objid", DbType.Guid);

                // REPLACE overwrites any row with the same id, so writing a changeset twice keeps
                // one list row.
                _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changeset_list] (id, identity) VALUES (@id, ?)" };
                _paramIdentity = new SQLiteParameter { DbType = DbType.Guid };
                _command.Parameters.Add(_paramChangesetId);
                _command.Parameters.Add(_paramIdentity);

                _valueCommand = new SQLiteCommand(connection) {CommandText = "REPLACE INTO [changeset_values] (id, object_id)  VALUES (@id, @objid)"};
                // The same _paramChangesetId object is added to both commands, so setting its
                // Value once in Update feeds both statements.
                _valueCommand.Parameters.Add(_paramChangesetId);
                _valueCommand.Parameters.Add(_paramObjId);
            }

            public void Update(DChangeset changeset)
            {
                _paramChangesetId.Value = changeset.Id;
                _paramIdentity.Value = changeset.Identity;
                _command.ExecuteNonQuery();
                // One values row per entry in Changed. REPLACE on the (id, object_id) key
                // collapses duplicate ids into a single row.
                foreach (var obj in changeset.Changed)
                {
                    _paramObjId.Value = obj;
                    _valueCommand.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Only the commands are disposed; the connection is passed in and stays with the
            /// caller.
            /// </summary>
            public void Dispose()
            {
                _command.Dispose();
                _valueCommand.Dispose();
            }
        }
    }
}
