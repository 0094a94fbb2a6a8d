/*
 * Returns the people whose last_change is strictly greater than a given value, decoding each row's
 * protobuf data column into a DPerson. The query runs through the connection pool and the value is
 * bound inside its callback. All matching rows are decoded into a list before the reader closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class PersonByLastChangeSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLastKnownChange;

        public PersonByLastChangeSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // A row whose last_change equals the given value is excluded: with 10 passed, only
            // rows at 11 and above are returned.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [people] WHERE last_change > @last_known_change" };
            _paramLastKnownChange = new SQLiteParameter("@last_known_change", DbType.Int64);
            _command.Parameters.Add(_paramLastKnownChange);
        }

        public async Task<IReadOnlyList<DPerson>> SelectAsync(long lastKnownChange)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // The named parameter object is shared by every call and is set afresh each time
                // before the command runs.
                _paramLastKnownChange.Value = lastKnownChange;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DPerson>();
                    while (await reader.ReadAsync())
                    {
                        // A NULL data column fails the byte[] cast and ends the call with an
                        // exception.
                        result.Add(Deserialize((byte[])reader.GetValue(0)));
                    }
                    return result;
                }
            });
        }

        /// <summary>
        /// Decodes one DPerson from a fresh MemoryStream over the row's bytes.
        /// </summary>
        private DPerson Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }
        
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
