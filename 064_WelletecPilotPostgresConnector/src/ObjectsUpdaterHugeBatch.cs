/*
 * Handles large object batches by staging them in a temporary table. The table is created, then
 * filled by a binary COPY with each object's id, serialized DTO, new last_change and expected
 * last_change. One statement then updates matching rows and inserts new ones, returning their ids.
 * Fewer ids than items means a concurrent change, reported as ConcurrentObjectChangeException. The
 * connection is kept because the DDL and the COPY use it directly.
 */
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectsUpdaterHugeBatch : DisposableCommandBase
    {
        private readonly NpgsqlConnection _connection;

        /// <summary>
        /// Unlike the array-based batch, this statement also sets last_change from the staged
        /// new_last_change, and it returns the affected ids rather than a count.
        /// </summary>
        private const string COMMAND = @"
                            WITH updated AS (
                                UPDATE objects o
                                SET data = t.data, last_change = t.new_last_change
                                FROM temp_objects t
                                WHERE o.id = t.id AND o.last_change = t.prev_last_change
                                RETURNING o.id
                            ),
                            inserted AS (
                                INSERT INTO objects (id, data, last_change)
                                SELECT t.id, t.data, t.new_last_change
                                FROM temp_objects t
                                WHERE NOT EXISTS (SELECT 1 FROM objects o WHERE o.id = t.id)
                                RETURNING id
                            )
                            SELECT id FROM updated
                            UNION ALL
                            SELECT id FROM inserted;";

        public ObjectsUpdaterHugeBatch(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _connection = connection;
        }

        public async Task UpdateMultipleAsync(IEnumerable<(INObject Obj, long PrevLastChange)> items)
        {
            var itemsList = items.ToList();

            // 1. создаем временную таблицу (без имен параметров @, тут просто DDL)
            string createTempTableSql = @"
            CREATE TEMP TABLE temp_objects (
                id UUID PRIMARY KEY,
                data BYTEA,
                new_last_change BIGINT,
                prev_last_change BIGINT
            ) ON COMMIT DROP;";

            // ON COMMIT DROP removes the table when the transaction commits, so a transaction must
            // already be open on the connection; in autocommit mode the table is gone right after
            // this statement. A second call within the same transaction fails because temp_objects
            // already exists.
            using (var createCmd = new NpgsqlCommand(createTempTableSql, _connection))
            {
                await createCmd.ExecuteNonQueryAsync();
            }

            // 2. через бинарный импорт заливаем данные во временную таблицу
            using (var writer = await _connection.BeginBinaryImportAsync("COPY temp_objects (id, data, new_last_change, prev_last_change) FROM STDIN (FORMAT BINARY)"))
            {
                foreach (var (obj, prev) in itemsList)
                {
                    byte[] data;
                    using (var msInner = new MemoryStream())
                    {
                        ProtoSerializer.Serialize(msInner, obj.Dto);
                        data = msInner.ToArray();
                    }

                    // Values are written in the column order of the COPY list, so these four
                    // writes must keep this sequence and these types.
                    await writer.StartRowAsync();
                    await writer.WriteAsync(obj.Id, NpgsqlDbType.Uuid);
                    await writer.WriteAsync(data, NpgsqlDbType.Bytea);
                    await writer.WriteAsync(obj.LastChange, NpgsqlDbType.Bigint);
                    await writer.WriteAsync(prev, NpgsqlDbType.Bigint);
                }
                // CompleteAsync finalizes the import; disposing the writer without calling it
                // cancels the copied rows.
                await writer.CompleteAsync();
            }

            // 3. Делаем один быстрый SQL-запрос, который сравнивает данные временной таблицы с реальной
            var successfulIds = new HashSet<Guid>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // The set would also absorb a repeated id, but the primary key on temp_objects
                    // already rejects duplicates during the COPY.
                    successfulIds.Add(reader.GetGuid(0));
                }
            }
                       
            // если количество обновленных строк меньше, чем количество, которые мы передали, значит возникла ошибка конкурентного обновления и необходимо вернуть исключение
            if (successfulIds.Count < itemsList.Count)
            { 
                throw new ConcurrentObjectChangeException();
            }
        }
    }
}
