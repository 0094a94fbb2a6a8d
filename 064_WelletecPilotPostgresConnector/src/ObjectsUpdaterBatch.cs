/*
 * Applies many object updates in one round trip by passing ids, serialized data and expected
 * last_change values as three parallel arrays to a single SQL statement. Existing rows with a
 * matching last_change are updated, missing ids are inserted, and the statement returns the total.
 * A total below the item count signals a concurrent change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Server.Core;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectsUpdaterBatch : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramIds;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramPreviousLastChanges;

        /// <summary>
        /// The three unnest calls in one SELECT list expand side by side, so element i of each
        /// array forms one source row. All CTEs see the table as it was before the statement, so
        /// inserted takes only ids that were absent. A row with a stale last_change lands in
        /// neither set.
        /// </summary>
        private const string COMMAND = @"
                            WITH source AS (
                    SELECT 
                        unnest(@ids) AS id,
                        unnest(@data) AS data,
                        unnest(@prev_last_changes) AS prev_last_change
                ),
                updated AS (
                    UPDATE objects o
                    SET data = s.data
                    FROM source s
                    WHERE o.id = s.id AND o.last_change = s.prev_last_change
                    RETURNING o.id
                ),
                inserted AS (
                    INSERT INTO objects (id, data)
                    SELECT s.id, s.data
                    FROM source s
                    WHERE NOT EXISTS (SELECT 1 FROM objects o WHERE o.id = s.id)
                    RETURNING id
                )
                SELECT count(*) AS affected_count
                FROM (
                    SELECT id FROM updated
                    UNION ALL
                    SELECT id FROM inserted
                ) AS all_rows;";

        public ObjectsUpdaterBatch(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramIds = new NpgsqlParameter("@ids", NpgsqlDbType.Array | NpgsqlDbType.Uuid);
            _paramData = new NpgsqlParameter("@data", NpgsqlDbType.Array | NpgsqlDbType.Bytea);
            _paramPreviousLastChanges = new NpgsqlParameter("@prev_last_changes", NpgsqlDbType.Array | NpgsqlDbType.Bigint);
            _command.Parameters.Add(_paramIds);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramPreviousLastChanges);
        }

        public async Task UpdateMultipleAsync(IEnumerable<(Guid Id, long LastChange, byte[] Data, long PreviousLastChange)> items)
        {
            // The input is materialized once so that the count and the indexed loop see the same
            // items. Every array is filled at the same index, so their positions stay aligned.
            var itemList = items.ToList();

            var ids = new Guid[itemList.Count];
            var dataArr = new byte[itemList.Count][];
            var lastChanges = new long[itemList.Count];
            var previousLastChanges = new long[itemList.Count];

            for (int i = 0; i < itemList.Count; i++)
            {
                var (id, lastChange, data, prevLastChange) = itemList[i];
                ids[i] = id;
                lastChanges[i] = lastChange;
                previousLastChanges[i] = prevLastChange;
                dataArr[i] = data;
            }

            _paramIds.Value = ids;
            _paramData.Value = dataArr;
            _paramPreviousLastChanges.Value = previousLastChanges;
            var affectedCount = await _command.ExecuteScalarAsync();

            // если количество обновленных строк меньше, чем количество, которые мы передали, значит возникла ошибка конкурентного обновления и необходимо вернуть исключение
            if ((affectedCount == null ? 0 : Convert.ToInt32(affectedCount)) < itemList.Count)
                throw new ConcurrentObjectChangeException();
        }
    }
}
