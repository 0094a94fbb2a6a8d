/*
 * Saves one object's serialized DTO into the objects table with optimistic concurrency. A new id
 * is inserted, and an existing row is overwritten only when its stored last_change equals the
 * caller's expected value. Otherwise ConcurrentObjectChangeException is thrown.
 */
using Welletec.Pilot.Common;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectUpdater : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramPreviousLastChange;
        /// <summary>
        /// The WHERE on the conflict branch makes a stale update affect zero rows instead of
        /// failing. For example, expecting 5 while the row holds 6 leaves the data unchanged.
        /// </summary>
        private const string COMMAND = "INSERT INTO objects (id, data) VALUES (@id, @data) ON CONFLICT (id) DO UPDATE SET data = excluded.data where objects.last_change = @previous_last_change";

        public ObjectUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };
            _paramPreviousLastChange = new NpgsqlParameter { DbType = DbType.Int64, ParameterName = "@previous_last_change" };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramPreviousLastChange);
        }

        public async Task UpdateAsync(INObject obj, long previousLastChange)
        {
            _paramId.Value = obj.Id;
            _paramPreviousLastChange.Value = previousLastChange;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, obj.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }

            int rowCount = await _command.ExecuteNonQueryAsync();

            // Zero rows can only come from the conflict branch with a mismatched last_change,
            // because a plain insert reports one row.
            if (rowCount == 0)
                throw new ConcurrentObjectChangeException();
        }
    }
}
