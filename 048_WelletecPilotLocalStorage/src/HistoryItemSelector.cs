/*
 * Loads one history item by id from [history_items]. The plain columns map straight onto a
 * DHistoryItem, and the [object] blob is decoded into a DObject through the overridable
 * DeserializeObject. The columns read here are the ones HistoryItemUpdater writes.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class HistoryItemSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public HistoryItemSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "SELECT [object_id], [reason], [creator_id], [created], [object], [due_to_person] FROM [history_items] WHERE id = ?"
            };
            _paramId = new SQLiteParameter() { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        public DHistoryItem Select(Guid historyItemId)
        {
            _paramId.Value = historyItemId;
            using (var reader = _command.ExecuteReader())
            {
                // An unknown id gives null rather than an exception.
                if (!reader.Read())
                    return null;

                var historyItem = new DHistoryItem();
                historyItem.Id = historyItemId;
                historyItem.ObjectId = (Guid)reader["object_id"];
                // The as cast turns a NULL reason (DBNull) into null instead of throwing.
                historyItem.Reason = reader["reason"] as string;
                // Convert.ToInt32 accepts whichever integer type the provider returns, such as
                // Int64, where a direct cast to int would fail.
                historyItem.CreatorId = Convert.ToInt32(reader["creator_id"]);
                historyItem.Created = (DateTime)reader["created"];
                historyItem.Object = DeserializeObject((byte[])reader["object"]);
                var availableDueToPerson = reader["due_to_person"];
                // A NULL due_to_person falls back to the creator. For example, creator_id 7 with
                // due_to_person NULL gives 7, while due_to_person 12 gives 12.
                historyItem.ChangeAvailableDueToPerson = availableDueToPerson != DBNull.Value
                        ? Convert.ToInt32(availableDueToPerson)
                        : historyItem.CreatorId;
                return historyItem;
            }
        }

        public void Dispose()
        {
            _command?.Dispose();
        }

        /// <summary>
        /// This is virtual so a subclass can decode the blob another way; the base version reads a
        /// protobuf DObject.
        /// </summary>
        protected virtual DObject DeserializeObject(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DObject>(stream);
            }
        }
    }
}
