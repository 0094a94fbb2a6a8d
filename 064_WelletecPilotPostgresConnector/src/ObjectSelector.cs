/*
 * Loads stored objects from the objects table, either one by id or many by an array of ids. Each
 * row's data column is a protobuf blob that is deserialized into a DObject, after which LastChange
 * is set from the last_change column, so the returned version matches the row as read. Both
 * classes log an OperationCanceledException to the console and rethrow it unchanged, so callers
 * still observe the cancellation.
 */
using Welletec.Pilot.Common;
using Npgsql;
using System;
using System.IO;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectSelector : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramId;
        private const string COMMAND = "SELECT data, last_change FROM objects WHERE id = @id";

        public ObjectSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter() { DbType = DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns null for an unknown id, and throws SqlNullValueException when the row exists but
        /// its data is NULL.
        /// </summary>
        public async Task<DObject> SelectAsync(Guid id)
        {
            _paramId.Value = id;

            try
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                        return null;

                    if (!(reader.GetValue(0) is byte[] bytes))
                        throw new SqlNullValueException();

                    using (var memoryStream = new MemoryStream(bytes))
                    {
                        var dObject = ProtoSerializer.Deserialize<DObject>(memoryStream);
                        dObject.LastChange = reader.GetInt64(1);
                        return dObject;
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }

    public class ObjectBulkSelector : DisposableCommandBase
    {

        private readonly NpgsqlParameter _paramId;
        private const string COMMAND = "SELECT data, last_change FROM objects WHERE id = ANY (@ids)";

        public ObjectBulkSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter() { ParameterName = "@ids", NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Uuid | NpgsqlTypes.NpgsqlDbType.Array, };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Rows come back in database order, not in the order of the ids. Unknown ids are simply
        /// absent, and an id listed twice still matches its row only once, so the list can be
        /// shorter than the array. An empty array returns an empty list.
        /// </summary>
        public async Task<List<DObject>> SelectAsync(Guid[] ids)
        {
            _paramId.Value = ids;

            try
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DObject>();
                    while (await reader.ReadAsync())
                    {
                        // A single NULL data column aborts the whole batch, and the rows already
                        // read are discarded along with the exception.
                        if (!(reader.GetValue(0) is byte[] bytes))
                            throw new SqlNullValueException();

                        using (var memoryStream = new MemoryStream(bytes))
                        {
                            var dObject = ProtoSerializer.Deserialize<DObject>(memoryStream);
                            dObject.LastChange = reader.GetInt64(1);
                            result.Add(dObject);
                        }
                    }
                    return result;
                }
            }
            catch (OperationCanceledException e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
