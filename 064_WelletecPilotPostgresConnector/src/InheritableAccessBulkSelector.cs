/*
 * Fetches the serialized access lists of many objects in one query and regroups the decoded
 * records by InheritanceSource. The ids are sent as one uuid array tested with ANY. Each row's
 * access column holds a protobuf list of AccessRecord, and the lists of all rows are merged before
 * grouping.
 */
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class InheritableAccessBulkSelector : DisposableCommandBase
    {
        private const string COMMAND = @"SELECT access FROM interitable_access WHERE object_id = ANY (@ids)";
        private readonly NpgsqlParameter _paramId;

        public InheritableAccessBulkSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            // Combining Uuid with Array makes Npgsql send the ids as uuid[], which matches the ANY
            // (@ids) test.
            _paramId = new NpgsqlParameter { ParameterName = "@ids", NpgsqlDbType = NpgsqlDbType.Uuid | NpgsqlDbType.Array };
            _command.Parameters.Add(_paramId);
        }

        public async Task<IReadOnlyDictionary<Guid, IReadOnlyList<AccessRecord>>> SelectAsync(IEnumerable<Guid> objIds)
        {
            // The sequence is enumerated once per call. An empty sequence matches no row and gives
            // an empty dictionary.
            _paramId.Value = objIds.ToArray();
            var result = new List<AccessRecord>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var bytes = reader.GetValue(0) as byte[];
                    // A NULL access column aborts the whole call with SqlNullValueException
                    // instead of being skipped.
                    if (bytes == null)
                    {
                        throw new SqlNullValueException();
                    }
                    using (var ms = new MemoryStream(bytes))
                    {
                        var acs = Welletec.Pilot.Common.ProtoSerializer.Deserialize<List<AccessRecord>>(ms);
                        result.AddRange(acs);
                    }
                }
                // The keys are InheritanceSource values, not the queried ids. Records from two
                // objects that share a source land in one list, and an object with no records gets
                // no key.
                return result
                    .GroupBy(x => x.InheritanceSource)
                    .ToDictionary(x => x.Key, x => (IReadOnlyList<AccessRecord>)x.ToList());
            }
        }
    }
}
