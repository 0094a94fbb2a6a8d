/*
 * Stores a settings collection under a string key. UpdateAsync serializes the collection with
 * ProtoSerializer into a byte array and upserts it. A new key inserts a row, and an existing key
 * has its data replaced wholesale.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class SettingsUpdater : DisposableCommandBase
    {
        private const string COMMAND = "INSERT INTO settings (\"key\", data) VALUES (@key, @data) ON CONFLICT (\"key\") DO UPDATE SET \"key\" = excluded.key, data = excluded.data";

        private readonly NpgsqlParameter _paramKey;
        private readonly NpgsqlParameter _paramData;
        public SettingsUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramKey = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@key" };
            _paramData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };
            _command.Parameters.Add(_paramKey);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(string key, DSettingsCollection settings)
        {
            _paramKey.Value = key;
            // The stream exists only for serialization; ToArray copies its contents into the
            // parameter value before the stream is disposed.
            using (var ms = new MemoryStream())
            {
                ProtoSerializer.Serialize(ms, settings);
                ms.Position = 0;
                _paramData.Value = ms.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }
    }
}
