/*
 * Saves a DHistoryItem into history_items with REPLACE INTO, through a command bound to the
 * connection passed in. UpdateAsync copies the item's scalar fields into six of the named
 * parameters and serializes Object with ProtoSerializer into the seventh. It then runs the
 * statement once. The stored layout matches what HistoryItemSelector reads back, including the
 * blob it deserializes as a DObject.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class HistoryItemUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramReason;
        private readonly SQLiteParameter _paramCreatorId;
        private readonly SQLiteParameter _paramCreated;
        private readonly SQLiteParameter _paramObject;
        private readonly SQLiteParameter _paramDueToPerson;

        public HistoryItemUpdater(SQLiteConnection connection)
        {
            // SQLite's REPLACE first deletes any existing row that clashes with the new one on a
            // unique or primary key constraint, then inserts. Where id is such a key, saving the
            // same item twice leaves one row with the latest values instead of failing.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [history_items] ([id], [object_id], [reason], [creator_id], [created], [object], [due_to_person]) VALUES (@id, @objectId, @reason, @creatorId, @created, @object, @dueToPerson)"
            };

            _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@objectId" };
            _paramReason = new SQLiteParameter { DbType = DbType.String, ParameterName = "@reason" };
            _paramCreatorId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@creatorId" };
            _paramCreated = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@created" };
            _paramObject = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@object" };
            _paramDueToPerson = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@dueToPerson" };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramReason);
            _command.Parameters.Add(_paramCreatorId);
            _command.Parameters.Add(_paramCreated);
            _command.Parameters.Add(_paramObject);
            _command.Parameters.Add(_paramDueToPerson);
        }

        public async Task UpdateAsync(DHistoryItem historyItem)
        {
            _paramId.Value = historyItem.Id;
            _paramObjectId.Value = historyItem.ObjectId;
            _paramReason.Value = historyItem.Reason;
            _paramCreatorId.Value = historyItem.CreatorId;
            _paramCreated.Value = historyItem.Created;
            // When reading, HistoryItemSelector maps a NULL in this column back to the creator id.
            _paramDueToPerson.Value = historyItem.ChangeAvailableDueToPerson;

            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, historyItem.Object);
                // ToArray copies the whole buffer whatever the stream position is, and the
                // resulting array stays valid after the stream is disposed.
                _paramObject.Value = stream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
