/*
 * Reads every row of the inheritable-access table and returns a map from object id to that
 * object's access records, each list decoded from a protobuf byte column. The query runs through
 * the command held by the base class.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class InheritableAccessAllSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT object_id, access FROM {0}.interitable_access";

        public InheritableAccessAllSelector(NpgsqlConnection connection)
            : base(connection, COMMAND, true)
        {
        }

        public async Task<ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>> SelectAsync()
        {          
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>();
                while (await reader.ReadAsync())
                {
                    var objectId = (Guid)reader["object_id"];
                    // The access column holds a serialized list of records. If an object_id
                    // appears twice, the later row replaces the earlier entry, because the indexer
                    // assigns rather than adds.
                    using (var stream = new MemoryStream((byte[])reader["access"]))
                        result[objectId] = ProtoSerializer.Deserialize<List<AccessRecord>>(stream);
                }

                return result;
            }
        }
    }
}
