/*
 * Reads the SQLite history_items table one page at a time. The constructor prepares a query with
 * positional LIMIT and OFFSET parameters. Each Select call sets them, reads that page in id order,
 * and deserializes each row's object blob into a DObject.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

namespace PostgresMigration
{
    /// <summary>
    /// Selects history items batch
    /// </summary>
    public class HistoryItemsAllSelectorLimit : IDisposable, IDataSelectorLimit<DHistoryItem>
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLimit;
        private readonly SQLiteParameter _paramOffset;

        public HistoryItemsAllSelectorLimit(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT [id], [object_id], [reason], [creator_id], [created], [object] FROM [history_items] ORDER BY id LIMIT ? OFFSET ?"
            };
            _paramLimit = new SQLiteParameter() { DbType = DbType.Int32 };
            _paramOffset = new SQLiteParameter() { DbType = DbType.Int64 };
            // The two ? placeholders are bound by position, so the limit must be added before the
            // offset.
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);
        }

        /// <summary>
        /// ORDER BY id keeps pages stable. With limit 1000, offset 0 returns the first 1000 ids and
        /// offset 1000 the next 1000, with no overlap while the table is unchanged. Each page is
        /// fully read into a list before returning, so the reader is already closed when the caller
        /// iterates.
        /// </summary>
        public IEnumerable<DHistoryItem> Select(int limit, int offset, CancellationToken ct)
        {
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;
            using (var reader = _command.ExecuteReader())
            {
                var items = new List<DHistoryItem>();

                while (reader.Read())
                {
                    // Cancellation is checked on every row and throws OperationCanceledException,
                    // discarding the rows already read for this page.
                    ct.ThrowIfCancellationRequested();
                    var item = new DHistoryItem
                    {
                        Id = (Guid)reader["id"],
                        ObjectId = (Guid)reader["object_id"],
                        Reason = reader["reason"] as string,
                        CreatorId = Convert.ToInt32(reader["creator_id"]),
                        Created = (DateTime)reader["created"],
                    };
                    using (var stream = new MemoryStream((byte[])reader["object"]))
                        item.Object = ProtoSerializer.Deserialize<DObject>(stream);
                    items.Add(item);
                }
                return items;
            }
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
