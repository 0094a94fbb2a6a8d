/*
 * Fetches up to 150 notification changesets stored for one person id and decodes each protobuf
 * payload. The id is bound inside the pool's callback just before the reader opens. All rows are
 * decoded into a list before the reader closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class NotificationSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public NotificationSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // LIMIT 150 caps a single call: with 200 rows stored for an id, only 150 come back,
            // and with no ORDER BY, SQLite decides which ones.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [notifications] WHERE id = ? LIMIT 150" };
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _command.Parameters.Add(_paramId);
        }

        public async Task<IReadOnlyList<DNotificationChangeset>> SelectAsync(int personId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // The value is bound inside the callback, so it is set in the same run that
                // executes the command.
                _paramId.Value = personId;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DNotificationChangeset>();
                    while (await reader.ReadAsync())
                    {
                        var value = reader.GetValue(0) as byte[];
                        // A NULL data column ends the call with SqlNullValueException instead of
                        // returning a partial list.
                        if (value == null)
                            throw new SqlNullValueException();
                        using (var buffer = new MemoryStream(value))
                        {
                            // Each byte array is read through its own MemoryStream, which is
                            // disposed once the changeset is decoded.
                            var message = ProtoSerializer.Deserialize<DNotificationChangeset>(buffer);
                            result.Add(message);
                        }
                    }
                    return result;
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
