/*
 * Schema version 5 step that creates the config.licenses table, keyed by uuid, and the
 * config.versions table. It then seeds versions with a single row whose settings_version is 1 and
 * whose server_version is NULL. The three statements run in order on the given connection, and the
 * insert needs the versions table created just before it.
 */
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    class S5_LicenseTable : IConfigUpdate
    {
        const string CREATE_LICENSE_TABLE_COMMAND =
            "CREATE TABLE config.licenses (id uuid NOT NULL, description varchar NULL, data text NOT NULL, CONSTRAINT licenses_pk PRIMARY KEY (id));";

        const string ADD_VERSION_COMMAND =
             "CREATE TABLE config.versions ( server_version varchar NULL, settings_version varchar NULL);";

        /// <summary>
        /// The integer literal is stored as the text '1' because settings_version is varchar.
        /// </summary>
        const string INSERT_FIRST_VERSION_COMMAND =
            "INSERT INTO config.versions (settings_version) VALUES(1);";

        public int Version => 5;

        public async Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(CREATE_LICENSE_TABLE_COMMAND, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
            using (NpgsqlCommand command = new NpgsqlCommand(ADD_VERSION_COMMAND, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
            using (NpgsqlCommand command = new NpgsqlCommand(INSERT_FIRST_VERSION_COMMAND, connection))
            {
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
