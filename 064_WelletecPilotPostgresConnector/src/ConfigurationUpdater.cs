/*
 * Writes a settings document into config.settings under the integer value of a SettingsKind. It
 * inserts a new row or replaces the data of the existing one. One command with reusable id and
 * data parameters serves every UpdateAsync call, and Dispose releases that command.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ConfigurationUpdater : IDisposable
    {
        internal const string xPathAdministratorPg = "//ServerAdministratorPg";
        internal const string xPathPasswordNodeOld = "@EncryptedPassword";
        internal const string PasswordNodeNameNew = "PasswordHash";
        internal const string AccessNodeName = "Access";
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramId;

        public ConfigurationUpdater(NpgsqlConnection connection)
        {
            // ON CONFLICT (id) needs a unique constraint or index on id; the update branch reuses
            // @data, so it writes the same bytes the insert would have written.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "INSERT INTO config.settings (id, data) VALUES (@id, @data) ON CONFLICT (id) DO UPDATE SET id = excluded.id, data = @data"
            };

            _paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
            _paramData = new NpgsqlParameter { DbType = DbType.String };
            _paramData.ParameterName = "@data";

            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// The kind is cast to its underlying int, so the stored id matches what
        /// ConfigurationSelector queries for the same kind.
        /// </summary>
        public async Task UpdateAsync(byte[] config, SettingsKind kind)
        {
            _paramId.Value = (int)kind;
            _paramData.Value = config;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
