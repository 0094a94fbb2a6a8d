/*
 * Writes a DHistoryItem into [history_items] with one reused REPLACE command, so a row clashing on
 * a unique key is overwritten instead of the insert failing. The scalar fields go into their own
 * columns through named parameters. Only the item's Object is serialized into the [object] blob,
 * by the overridable Serialize. Update blocks on UpdateAsync, and both fill the same shared
 * parameter objects, so calls on one instance must not overlap.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class HistoryItemUpdater : IDisposable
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
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [history_items] "
                              + "([id], [object_id], [reason], [creator_id], [created], [object], [due_to_person]) VALUES "
                              + "(@id, @objectId, @reason, @creatorId, @created, @object, @dueToPerson)"
            };
            // Each name matches an @-placeholder in CommandText, so values are bound by name
            // rather than by the order in which the parameters are added.
            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
            _paramObjectId = new SQLiteParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@objectId" };
            _paramReason = new SQLiteParameter() { DbType = System.Data.DbType.String, ParameterName = "@reason" };
            _paramCreatorId = new SQLiteParameter() { DbType = System.Data.DbType.Int32, ParameterName = "@creatorId" };
            _paramCreated = new SQLiteParameter() { DbType = System.Data.DbType.DateTime, ParameterName = "@created" };
            _paramObject = new SQLiteParameter() { DbType = DbType.Binary, ParameterName = "@object" };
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
            // Every parameter is overwritten on each call, so no value from the previous item
            // carries over into this row.
            _paramId.Value = historyItem.Id;
            _paramObjectId.Value = historyItem.ObjectId;
            _paramReason.Value = historyItem.Reason;
            _paramCreatorId.Value = historyItem.CreatorId;
            _paramCreated.Value = historyItem.Created;
            // The blob holds only the serialized Object. Id, reason, creator, creation time and
            // due-to-person live in their own columns, which is how HistoryItemSelector reads them
            // back.
            _paramObject.Value = Serialize(historyItem);
            _paramDueToPerson.Value = historyItem.ChangeAvailableDueToPerson;

            await _command.ExecuteNonQueryAsync();
        }

        public void Update(DHistoryItem historyItem)
        {
            // Blocks the caller until the asynchronous write finishes. GetAwaiter().GetResult()
            // rethrows a failure as its original exception rather than wrapping it in an
            // AggregateException.
            UpdateAsync(historyItem).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// This is virtual so a subclass can store the object in another form; the base version
        /// writes Object as protobuf.
        /// </summary>
        protected virtual byte[] Serialize(DHistoryItem historyItem)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, historyItem.Object);
                return stream.ToArray();
            }
        }
    }
}
