/*
 * Stores a counter under its name as an upsert: the first write inserts a row, and later writes
 * with the same name replace the serialized data.
 */
using Welletec.Pilot.Common;
using System;
using System.IO;
using Npgsql;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class CounterUpdater : DisposableCommandBase
    {
        private const string COMMAND = "INSERT INTO counters (\"name\", \"data\") VALUES (@name, @data) ON CONFLICT (\"name\") DO UPDATE SET name = excluded.name, data = excluded.data";
        private readonly NpgsqlParameter _paramName;
        private readonly NpgsqlParameter _paramData;

        public CounterUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramName = new NpgsqlParameter() { DbType = DbType.String, ParameterName = "@name" };
            _paramData = new NpgsqlParameter() { DbType = DbType.Binary, ParameterName = "@data" };
            _command.Parameters.Add(_paramName);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// Name and data are both assigned before execution since the parameters carry values left
        /// over from earlier calls.
        /// </summary>
        public async Task UpdateAsync(DCounter counter)
        {
            _paramName.Value = counter.Name;
            _paramData.Value = Serialize(counter);

            await _command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Protobuf-serializes the counter to a byte array; because the method is virtual, a
        /// subclass can change how the data column is produced without touching the upsert.
        /// </summary>
        protected virtual byte[] Serialize(DCounter counter)
        {
            using (var memoryStream = new MemoryStream())
            {
                ProtoSerializer.Serialize(memoryStream, counter);
                return memoryStream.ToArray();
            }
        }
    }
}
