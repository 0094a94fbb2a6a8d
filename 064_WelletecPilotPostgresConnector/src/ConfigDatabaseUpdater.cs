/*
 * Brings the configuration database up to date in two steps on one connection. First it records a
 * newer server version string in config.versions. Then it runs every update script past the stored
 * settings_version, in array order, and saves the last script's version number. Each step runs in
 * its own transaction, opened through BeginTransactionAsync, which also runs the lock and
 * drop-connections commands. If the versions table is missing, it is treated as version 0, so all
 * scripts run from the first.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Welletec.Pilot.PostgresConnector.UpdateScripts.Config;
using Npgsql;
using NpgsqlTypes;
using log4net;

namespace Welletec.Pilot.PostgresConnector
{
    public class ConfigDatabaseUpdater
    {
        private readonly string _connectionString;
        protected static readonly ILog Logger = LogManager.GetLogger(Assembly.GetCallingAssembly(), "ConfigDatabaseUpdater");

        public ConfigDatabaseUpdater(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Stored settings_version as an int; NULL or no row gives 0. Because the method is public
        /// and static, callers can read the version without an updater instance.
        /// </summary>
        public static async Task<int> GetCurrentVersionAsync(NpgsqlConnection connection)
        {
            try
            {
                using (var command = new NpgsqlCommand("SELECT settings_version FROM config.versions", connection))
                {
                    var data = await command.ExecuteScalarAsync();
                    if (data == DBNull.Value || data == null)
                    {
                        return 0;
                    }

                    return Convert.ToInt32(data);
                }
            }
            catch (PostgresException ex)
            {
                // 42P01 is PostgreSQL's undefined_table code. A missing config.versions table
                // counts as version 0; any other PostgreSQL error is rethrown.
                if (ex.SqlState == "42P01")
                {
                    return 0;
                }

                throw;
            }
        }

        /// <summary>
        /// The server version goes first. On a database with no versions table,
        /// GetCurrentServerVersionAsync already runs the schema scripts, and the later
        /// UpdateDbSchemaAsync call then finds nothing left to do.
        /// </summary>
        public async Task UpdateAsync(UpdateConfigDbParameters updateParams)
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            {
                await connection.OpenAsync();

                await UpdateServerVersionAsync(connection, updateParams);

                await UpdateDbSchemaAsync(connection, updateParams);
            }
        }

        private async Task UpdateServerVersionAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            var currentServerVersion = await GetCurrentServerVersionAsync(connection, updateParams);

            if (updateParams.Version.CompareTo(currentServerVersion) > 0)
            {
                using var transaction = await BeginTransactionAsync(connection);
                await UpdateVersionAsync(updateParams.Version, connection);

                transaction.Commit();
            }
        }

        private async Task<Version> GetCurrentServerVersionAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            try
            {
                using (var command = new NpgsqlCommand("SELECT server_version FROM config.versions", connection))
                {
                    var data = await command.ExecuteScalarAsync();
                    if (data == DBNull.Value || data == null)
                    {
                        return new Version("0.0.0.0");
                    }

                    return new Version(data.ToString());
                }
            }
            catch (PostgresException ex)
            {
                if (ex.SqlState == "42P01")
                {
                    // With no versions table, the schema scripts run here first, so that the table
                    // should exist when UpdateVersionAsync writes server_version afterwards.
                    await UpdateDbSchemaAsync(connection, updateParams); 
                    return new Version("0.0.0.0");
                }

                throw;
            }
        }

        private async Task UpdateDbSchemaAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            var currentVersion = await GetCurrentVersionAsync(connection);
            var schema = UpdateScripts();
            // Index of the first script still to run; when it equals schema.Length, the database
            // is current and no transaction is opened.
            var currentVersionIndex = FindTotalVersionIndex(currentVersion, schema);

            if (currentVersionIndex != schema.Length)
            {
                using var transaction = await BeginTransactionAsync(connection);

                IConfigUpdate script = null;

                // All pending scripts share one transaction. If one fails, the rethrow skips
                // Commit, disposing the transaction rolls back the earlier scripts too, and
                // settings_version keeps its old value.
                for (int i = currentVersionIndex; i < schema.Length; i++)
                {
                    script = schema[i];

                    Logger.Info($"Запущен скрипт обновления конфигурационной базы до версии {script.Version}");

                    try
                    {
                        await script.UpdateAsync(connection, updateParams);
                        Logger.Info($"Конфигурационная База успешно обновлена до версии {script.Version}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Fatal("При обновлении конфигурационной базы произошла ошибка.", ex);
                        throw;
                    }
                }

                if (script != null)
                {
                    // Only the version of the last script executed is stored, not one version per
                    // script.
                    await UpdateVersionAsync(script.Version, connection);
                }

                transaction.Commit();
            }
        }

        private async Task UpdateVersionAsync(int scriptVersion, NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand { Connection = connection, CommandText = @"UPDATE config.versions SET settings_version = @version" })
            {
                var parameter = new NpgsqlParameter("@version", NpgsqlDbType.Integer) { Value = scriptVersion };
                command.Parameters.Add(parameter);

                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Stores a four-part string such as 2.1.0.0.
        /// </summary>
        private async Task UpdateVersionAsync(Version serverVersion, NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand { Connection = connection, CommandText = @"UPDATE config.versions SET server_version = @version" })
            {
                var parameter = new NpgsqlParameter("@version", NpgsqlDbType.Varchar) { Value = serverVersion.ToString(4) };
                command.Parameters.Add(parameter);

                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Maps a stored version number to the array index where updating resumes. Version 0 starts
        /// at index 0. Otherwise it returns one past the entry with that Version; for example, a
        /// match at index 3 returns 4, so scripts from index 4 onward run. An unknown number
        /// throws.
        /// </summary>
        private int FindTotalVersionIndex(int currentVersion, IConfigUpdate[] schema)
        {
            if (currentVersion == 0)
            {
                return 0;
            }

            for (var i = schema.Length - 1; i >= 0; i--)
            {
                if (schema[i].Version == currentVersion)
                {
                    return i + 1;
                }
            }

            throw new Exception(@"Unknown configuration database version " + currentVersion);
        }

        private async Task<System.Data.Common.DbTransaction> BeginTransactionAsync(NpgsqlConnection connection)
        {
            // The transaction starts before the lock and drop-connections commands, so both run
            // inside it and are released or rolled back with it.
            var transaction = connection.BeginTransaction();

            using var charCommand = new LockDatabaseCommand(connection);
            charCommand.LockDatabase();

            using var command = new DropConnectionsCommand(connection);
            await command.DropConnectionsAsync(connection.Database);

            return transaction;
        }

        /// <summary>
        /// Array order is the order in which the scripts run, and FindTotalVersionIndex relies on
        /// it; a new script belongs at the end.
        /// </summary>
        private IConfigUpdate[] UpdateScripts()
        {
            return new IConfigUpdate[]
            {
                new EmptyUpdateScript(1),
                new EmptyUpdateScript(2),
                new EmptyUpdateScript(3),
                new EmptyUpdateScript(4),
                new S5_LicenseTable(),
                new S6_MigrateLdapSettings(),
                new Reservation(),
                new S8_Reservation(),
                new S9_EncryptedPasswordToHashConversion(),
                new S10_AdministratorAccessFlags(),
            };
        }
    }
}
