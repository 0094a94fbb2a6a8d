/*
 * Lists the ids of the people subscribed to one object. SelectAsync runs the reused command
 * through the connection pool's ExecuteCommandAsync. It binds the object id inside the callback
 * and reads the first column of each row as an int.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class SubscriptionsSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramObjId;

        public SubscriptionsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT [person_id] FROM [subscriptions] WHERE obj_id = ?"
            };
            _paramObjId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramObjId);
        }

        public async Task<List<int>> SelectAsync(Guid objectId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramObjId.Value = objectId;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<int>();
                    // An object with no subscriptions yields an empty list, not null. With no
                    // ORDER BY, the ids come in whatever order SQLite returns them.
                    while (await reader.ReadAsync())
                    {
                        result.Add(reader.GetInt32(0));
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
