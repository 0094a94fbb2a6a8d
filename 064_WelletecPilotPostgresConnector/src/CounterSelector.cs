/*
 * Loads a named counter by deserializing the protobuf blob in the data column of the counters
 * table.
 */
using Welletec.Pilot.Common;
using System;
using Npgsql;
using System.IO;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using System.Data.SqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class CounterSelector : DisposableCommandBase
    {
        private const string COMMAND = "SELECT data FROM counters WHERE name = @name";
        private readonly NpgsqlParameter _paramName;

        public CounterSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramName = new NpgsqlParameter() { DbType = DbType.String, ParameterName = "@name" };
            _command.Parameters.Add(_paramName);
        }

        /// <summary>
        /// Returns null when no row has the name. A row whose data is NULL comes back as DBNull
        /// rather than byte[], so the pattern check fails and SqlNullValueException is thrown
        /// instead of returning a null counter. Only the first row read is used.
        /// </summary>
        public async Task<DCounter> SelectAsync(string name)
        {
            _paramName.Value = name;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;

                if (!(reader.GetValue(0) is byte[] bytes))
                    throw new SqlNullValueException();

                using (var memoryStream = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DCounter>(memoryStream);
                }
            }
        }
    }
}
