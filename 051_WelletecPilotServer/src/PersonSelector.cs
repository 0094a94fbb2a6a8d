/*
 * Reads every row of [people] and decodes each protobuf data column into a DPerson, running the
 * query through the connection pool. It serves as the IPersonSelector implementation.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class PersonSelector : IPersonSelector
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public PersonSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // There is no filter, so each call decodes the whole table; an empty table returns an
            // empty list.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [people]" };
        }

        public async Task<IReadOnlyList<DPerson>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DPerson>();
                    while (await reader.ReadAsync())
                    {
                        // A NULL data column fails the byte[] cast and ends the call with
                        // InvalidCastException.
                        result.Add(Deserialize((byte[])reader.GetValue(0)));
                    }
                    return result;
                }
            });
        }

        /// <summary>
        /// Each row gets its own MemoryStream, which is disposed after decoding.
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
