/*
 * Saves a named settings collection as a binary blob in the settings table, replacing the blob if
 * the key already exists. ProtoSerializer writes the collection into a memory stream, and the
 * stream's bytes become the data parameter before the upsert runs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class SettingsUpdater : DisposableCommandBase
    { 
/// <summary>
/// The key column is quoted in the SQL. On conflict, key is set to the same value and data is
/// replaced by the new bytes.
/// </summary>
const string COMMAND = "INSERT INTO settings (\"key\", data) VALUES (@key, @data) ON CONFLICT (\"key\") DO UPDATE SET \"key\" = excluded.key, data = excluded.data";
        private readonly NpgsqlParameter _paramKey;
        private readonly NpgsqlParameter _paramData;

        public SettingsUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramKey = new NpgsqlParameter {DbType = System.Data.DbType.String, ParameterName = "@key"};
            _paramData = new NpgsqlParameter {DbType = System.Data.DbType.Binary, ParameterName = "@data"};
            _command.Parameters.Add(_paramKey);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(string key, DSettingsCollection settings)
        {
            _paramKey.Value = key;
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
