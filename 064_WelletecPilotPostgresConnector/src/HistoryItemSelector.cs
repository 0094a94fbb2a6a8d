/*
 * Loads one history item from history_items by its GUID and rebuilds it as a DHistoryItem. Plain
 * columns are copied across. The object column holds a serialized DObject, which
 * Common.ProtoSerializer decodes. A NULL due_to_person falls back to the creator.
 */
using System.IO;
using System.Data;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class HistoryItemSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT object_id, reason, creator_id, created, object, due_to_person FROM history_items WHERE id = @id";
        private readonly NpgsqlParameter _paramId;
        public HistoryItemSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DHistoryItem> SelectAsync(Guid historyItemId)
        {
            _paramId.Value = historyItemId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                {
                    // An unknown id returns null rather than an empty item.
                    return null;
                }
                var historyItem = new DHistoryItem();
                // The id is not read back from the row; the requested id is used, because the
                // query filters on it.
                historyItem.Id = historyItemId;
                historyItem.ObjectId = (Guid)reader["object_id"];
                historyItem.Reason = reader["reason"] as string;
                // Convert.ToInt32 accepts whatever integer type the column holds and throws if the
                // value does not fit in an int.
                historyItem.CreatorId = Convert.ToInt32(reader["creator_id"]);
                historyItem.Created = (DateTime)reader["created"];
                using (var ms = new MemoryStream((byte[])reader["object"]))
                {
                    historyItem.Object = Common.ProtoSerializer.Deserialize<DObject>(ms);
                }
                var dp = reader["due_to_person"];
                // Example: creator 5 with due_to_person NULL gives ChangeAvailableDueToPerson 5,
                // while due_to_person 7 gives 7.
                historyItem.ChangeAvailableDueToPerson = dp != DBNull.Value ? Convert.ToInt32(dp) : historyItem.CreatorId;

                return historyItem;
            }
        }
    }
}
