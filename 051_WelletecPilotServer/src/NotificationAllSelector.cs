/*
 * Loads every stored notification row and decodes its protobuf payload into a
 * DNotificationChangeset paired with the row's person id. The read runs inside the connection
 * pool's ExecuteCommandAsync. The whole result is built into a list before the reader closes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class NotificationAllSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public NotificationAllSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // SELECT * is read by position, so the code depends on the table's first column being
            // the person id and its second the serialized data.
            _command = new SQLiteCommand { CommandText = "SELECT * FROM [notifications]" };
        }

        public async Task<IReadOnlyList<Tuple<int, DNotificationChangeset>>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<Tuple<int, DNotificationChangeset>>();
                    while (await reader.ReadAsync())
                    {
                        // Column 0 must hold an integer, which GetInt32 reads as the person id.
                        var personId = reader.GetInt32(0);
                        var value = reader.GetValue(1) as byte[];
                        // A NULL payload aborts the whole call with SqlNullValueException, and
                        // rows already decoded are discarded.
                        if (value == null)
                            throw new SqlNullValueException();
                        using (var buffer = new MemoryStream(value))
                        {
                            var message = ProtoSerializer.Deserialize<DNotificationChangeset>(buffer);
                            // Rows are kept in the order the reader returns them, one tuple per
                            // row.
                            result.Add(new Tuple<int, DNotificationChangeset>(personId, message));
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
