/*
 * Reads notification changesets, stored as protobuf blobs in the notifications table, through the
 * connection pool. NotificationSelector returns the changesets for one id value, capped at 150
 * rows. NotificationAllSelector returns every row paired with its id. Both turn each blob back
 * into a DNotificationChangeset with ProtoSerializer and throw SqlNullValueException when a row's
 * data is not a byte array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class NotificationSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public NotificationSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // LIMIT 150 without ORDER BY caps the count, but when more rows match, SQLite decides
            // which ones are returned.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [notifications] WHERE id = ? LIMIT 150"};
            _paramId = new SQLiteParameter {DbType = DbType.Int32};
            _command.Parameters.Add(_paramId);
        }

        public async Task<IReadOnlyList<DNotificationChangeset>> SelectAsync(int personId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // The personId argument is compared with the id column of notifications, the same
                // column NotificationDeleter deletes by.
                _paramId.Value = personId;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DNotificationChangeset>();
                    while (await reader.ReadAsync())
                    {
                        var serialized = reader.GetValue(0) as byte[];
                        // A bad data value fails the whole call instead of skipping the row, so no
                        // partial list is returned.
                        if (serialized == null) throw new SqlNullValueException();
                        using (var stream = new MemoryStream(serialized))
                        {
                            var notifications = ProtoSerializer.Deserialize<DNotificationChangeset>(stream);
                            result.Add(notifications);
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

    public class NotificationAllSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public NotificationAllSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The columns of SELECT * are read by position below, so the code relies on the
            // table's column order: id first, data second.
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
                        // GetInt32 reads the id column, and the tuple keeps it so callers know
                        // which id each changeset belongs to.
                        var id = reader.GetInt32(0);
                        var serialized = reader.GetValue(1) as byte[];
                        if (serialized == null) throw new SqlNullValueException();
                        using (var stream = new MemoryStream(serialized))
                        {
                            var notifications = ProtoSerializer.Deserialize<DNotificationChangeset>(stream);
                            result.Add(new Tuple<int, DNotificationChangeset>(id, notifications));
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
