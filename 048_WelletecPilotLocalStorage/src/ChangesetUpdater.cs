/*
 * Stores a batch of changesets: the id and identity go to changeset_list, and each changed object
 * goes to changeset_values. last_object_changeset keeps the highest changeset id seen for each
 * object. The three prepared commands share parameter objects, so one Value assignment feeds every
 * command holding it. Update writes the list and value rows while reducing the batch in memory to
 * one maximum id per object, then runs one upsert per distinct object.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetUpdater : IDisposable
    {
        private readonly SQLiteConnection _connection;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteCommand _valueCommand;
        private readonly SQLiteCommand _lastByObjCommand;
        private readonly SQLiteParameter _paramObjId;
        private readonly SQLiteParameter _paramChangesetId;

        public ChangesetUpdater(SQLiteConnection connection)
        {
            _connection = connection;

            // _paramChangesetId binds @id in all three statements. _paramObjId binds @objid in the
            // value and last-object statements.
            _paramChangesetId = new SQLiteParameter("@id", System.Data.DbType.Int64);
            _paramObjId = new SQLiteParameter("@objid", System.Data.DbType.Guid);

            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changeset_list] (id, identity) VALUES (@id, ?)" };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid};
            _command.Parameters.Add(_paramChangesetId);
            _command.Parameters.Add(_paramIdentity);

            _valueCommand = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changeset_values] (id, object_id)  VALUES (@id, @objid)" };
            _valueCommand.Parameters.Add(_paramChangesetId);
            _valueCommand.Parameters.Add(_paramObjId);

            // Upsert on object_id, which needs a unique constraint on that column. The WHERE
            // applies the update only when the incoming id is larger, so writing an older batch
            // never lowers the stored value.
            _lastByObjCommand = new SQLiteCommand(connection)
            {
                CommandText = @"INSERT INTO [last_object_changeset] (object_id, changeset_id)
                                VALUES (@objid, @id)
                                ON CONFLICT(object_id) DO UPDATE SET changeset_id = excluded.changeset_id
                                WHERE excluded.changeset_id > [last_object_changeset].changeset_id;"
            };
            _lastByObjCommand.Parameters.Add(_paramObjId);
            _lastByObjCommand.Parameters.Add(_paramChangesetId);
        }

        public void Update(IReadOnlyList<INChangeset> changesets)
        {
            Dictionary<Guid, long> dic = new Dictionary<Guid, long>();

            foreach (var changeset in changesets)
            {
                _paramChangesetId.Value = changeset.Id;
                _paramIdentity.Value = changeset.Identity;
                _command.ExecuteNonQuery();

                // Example: changeset 7 with objects A and B, followed by changeset 9 with A,
                // leaves the dictionary as {A: 9, B: 7}. That gives two upserts instead of three.
                foreach (var objectId in changeset.Changed)
                {
                    _paramObjId.Value = objectId;
                    _valueCommand.ExecuteNonQuery();

                    // для ускорения
                    if(!dic.TryGetValue(objectId, out long csid))
                    {
                        csid = changeset.Id;
                        dic[objectId] = csid;
                    }
                    else
                    {
                        if (csid < changeset.Id)
                            dic[objectId] = changeset.Id;
                    }
                }
            }

            // после предварительного заполнения словаря, затем циклом в БД
            foreach (var kv in dic)
            {
                // Both shared parameters are set again because the first loop left them holding
                // the last written pair. If the table already has A at 10, the upsert of 9 keeps
                // 10.
                _paramObjId.Value = kv.Key;
                _paramChangesetId.Value = kv.Value;
                _lastByObjCommand.ExecuteNonQuery();
            }
        }


        public void Dispose()
        {
            _command.Dispose();
            _valueCommand.Dispose();
            _lastByObjCommand.Dispose();
        }
    }
}
