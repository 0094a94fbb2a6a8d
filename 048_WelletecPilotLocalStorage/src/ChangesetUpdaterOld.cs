/*
 * Stores one changeset in SQLite inside a single transaction: an id and identity row in
 * changeset_list, then one changeset_values row per changed object id. Both prepared commands are
 * built once in the constructor and reused for every Update call. Dispose releases the commands
 * but leaves the caller's connection open.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    [Obsolete]
    class ChangesetUpdaterOld : IDisposable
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
            _command = new SQLiteCommand(connection) {CommandText = "REPLACE INTO [changeset_list] (id, identity) VALUES (@id, ?)"};
            _paramIdentity = new SQLiteParameter {DbType = DbType.Guid};
            _command.Parameters.Add(_paramChangesetId);
            _command.Parameters.Add(_paramIdentity);
            _valueCommand = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changeset_values] (id, object_id)  VALUES (@id, @objid)" };
            // The same id parameter object is added to both commands, so setting its value once in
            // Update feeds both statements.
            _valueCommand.Parameters.Add(_paramChangesetId);
            _valueCommand.Parameters.Add(_paramObjId);
        }

        public void Update(DChangeset changeset)
        {
            _paramChangesetId.Value = changeset.Id;
            // If any statement throws, the transaction is disposed without Commit, so none of this
            // changeset's rows are kept.
            using (var tr = _connection.BeginTransaction())
            {
                _paramIdentity.Value = changeset.Identity;
                _command.ExecuteNonQuery();

                // An empty Changed list still writes the changeset_list row; REPLACE overwrites a
                // conflicting row instead of failing.
                foreach (var i in changeset.Changed)
                {
                    _paramObjId.Value = i;
                    _valueCommand.ExecuteNonQuery();
                }

                tr.Commit();
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _valueCommand.Dispose();
        }
    }
}
