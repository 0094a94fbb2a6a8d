/*
 * Builds the Configuration for the migrated server from an XML migration settings file plus values
 * given by the caller. GetConfiguration deserializes the settings, copies the logging,
 * authentication and URL-handler options across, and turns scalable mode on. It then calls
 * GetDatabases, which derives one Postgres connection string per database from a single base
 * connection string.
 */
using System.Collections.Generic;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace PgMigration.Core
{
    /// <summary>
    /// Runs configuration converter
    /// </summary>
    public class ConfigurationConverter
    {
        /// <summary>
        /// Builds pilot config from settings for migration
        /// </summary>
        public static Configuration GetConfiguration(string settingsPath, string defaultDbName, string redisConnectionString,
            List<ServerAdministratorPg> administrators, string postgresConnectionString)
        {
            var configMigration = ConfigurationMigrationSerializer.Deserialize(settingsPath);

            var configuration = new Configuration
            {
                DefaultDbName = defaultDbName,
                RedisConnectionString = !string.IsNullOrEmpty(redisConnectionString) ? redisConnectionString.GetRedisConnectionString() : null,
                Databases = GetDatabases(configMigration, postgresConnectionString),
                AdministratorsPg = administrators,
                IsExtendedLoggingEnabled = configMigration.IsExtendedLoggingEnabled,
                IsAutomationLoggingEnabled = configMigration.IsAutomationLoggingEnabled,
                CheckChangeCreator = configMigration.CheckChangeCreator,
                IsFileReadJournalingEnabled = configMigration.IsFileReadJournalingEnabled,
                RealIpHeaderName = configMigration.RealIpHeaderName,
                IsScalabeMode = true,
                OidcServer = configMigration.OidcServer,
                IgnoreUserActionsLogging = configMigration.IgnoreUserActions,
                IgnoreAdminActionsLogging = configMigration.IgnoreAdminActions,
                AuthenticationMode = configMigration.AuthenticationMode,
                UrlHandlerServiceParameters = configMigration.UrlHandlerServiceParameters
            };

            return configuration;
        }

        private static List<DatabaseParameters> GetDatabases(ConfigurationMigration configuration, string connectionString)
        {
            var databases = new List<DatabaseParameters>();
            // One builder is parsed from the base Postgres string and reused for every database in
            // the loop.
            var connectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString);

            foreach (var database in configuration.Databases)
            {
                var newDatabase = new DatabaseParameters();

                newDatabase.Id = database.Id;
                newDatabase.Name = database.Name;
                // Only databases in the Launched state are marked as launched. The state itself is
                // copied unchanged.
                newDatabase.IsLaunched = database.State == Welletec.Pilot.DataClasses.DatabaseState.Launched;
                newDatabase.State = database.State;
                newDatabase.FileArchiveFolders = database.FileArchiveFolders;

                // Only the Database key changes on each pass. For example, a base string for host
                // h and database postgres, with a database named alpha, gives a string naming host
                // h and database alpha; every other key carries over from the base.
                connectionStringBuilder.Database = database.Name;
                newDatabase.PgConnectionString = ConnectionSettings.GetPgConnectionString(connectionStringBuilder.ToString());

                // Warm-up is switched off for every migrated database.
                newDatabase.WarmUp = false;

                databases.Add(newDatabase);
            }

            return databases;
        }
    }
}
