/*
 * Reads one history entry by its id and rebuilds a DHistoryItem from the columns, deserializing
 * the stored object blob into a DObject with ProtoSerializer. The shared command runs through the
 * connection pool's ExecuteCommandAsync, with the id bound inside the callback. Only the first
 * returned row is used, and when there is no row the result is null.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class HistoryItemSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public HistoryItemSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT [object_id], [reason], [creator_id], [created], [object], [due_to_person]  FROM [history_items] WHERE id = ?"
            };

            _paramId = new SQLiteParameter { DbType = DbType.Guid };            
            _command.Parameters.Add(_paramId);
        }

        public async Task<DHistoryItem> SelectAsync(Guid historyItemId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = historyItemId;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    if(!await reader.ReadAsync())
                        return null;

                    var historyItem = new DHistoryItem();
                    historyItem.Id = historyItemId;
                    historyItem.ObjectId = (Guid)reader["object_id"];
                    // The "as" cast turns a NULL reason into null instead of throwing.
                    historyItem.Reason = reader["reason"] as string;
                    historyItem.CreatorId = Convert.ToInt32(reader["creator_id"]);
                    historyItem.Created = (DateTime)reader["created"];
                    var subjectId = reader["due_to_person"];
                    // A NULL due_to_person falls back to the creator. With creator_id 7 and
                    // due_to_person NULL, ChangeAvailableDueToPerson is 7; with due_to_person 12,
                    // it is 12.
                    historyItem.ChangeAvailableDueToPerson = subjectId != DBNull.Value ? Convert.ToInt32(subjectId) : historyItem.CreatorId;
                    // The object column must hold a blob, because the byte[] cast throws when the
                    // column is NULL.
                    using (var stream = new MemoryStream((byte[])reader["object"]))
                    {
                        historyItem.Object = ProtoSerializer.Deserialize<DObject>(stream);
                    }

                    return historyItem;
                }
            });
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            _command?.Dispose();
        }

        #endregion
    }
}
