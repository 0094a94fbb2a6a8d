/*
 * Fetches the inheritable access list of one object, stored as a single protobuf-serialized List
 * of AccessRecord in the access column of the interitable_access table.
 */
using Welletec.Pilot.Common;
using System;
using Npgsql;
using System.IO;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace Welletec.Pilot.PostgresConnector
{
    public class InheritableAccessSelector : DisposableCommandBase
    {
        private const string COMMAND = "SELECT access FROM interitable_access WHERE object_id = @id";
        private readonly NpgsqlParameter _paramId ;

        public InheritableAccessSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter() { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Null means the object has no row, which differs from an empty list deserialized from a
        /// stored blob. A NULL access column raises SqlNullValueException, and only the first
        /// matching row is read.
        /// </summary>
        public async Task<List<AccessRecord>> SelectAsync(Guid objectId)
        {
            _paramId.Value = objectId;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;

                if (!(reader.GetValue(0) is byte[] bytes))
                    throw new SqlNullValueException();

                using (var memoryStream = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<List<AccessRecord>>(memoryStream);
                }
            }
        }
    }
}
