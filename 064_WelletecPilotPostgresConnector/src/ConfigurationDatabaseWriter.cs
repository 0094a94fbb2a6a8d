/*
 * Creates or updates the configuration database from a Configuration object. CreateConfigDb points
 * the default connection string at the config database name and checks through
 * ConfigDatabaseCreator whether that database exists. It then either creates the database and
 * stores the whole configuration, or merges the new values into the stored one via UpdateConfigDb.
 * In both cases the configuration is serialized to XML and written through
 * ConfigDatabaseConnector.WriteConfig under SettingsKind.Config.
 */
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ConfigurationDatabaseWriter
    {
        private static readonly XmlSerializer ConfigurationSerializer = new XmlSerializer(typeof(Configuration));

        public static void CreateConfigDb(string defaultDbConnectionString, string configDbName, Configuration configuration)
        {
            // This connection targets the default database and is used only for the existence
            // check and the creation.
            using var cnn = new NpgsqlConnection(defaultDbConnectionString);
            cnn.Open();

            var creator = new ConfigDatabaseCreator(GetConfigDbConnectionString(defaultDbConnectionString, configDbName));
            // The connector does not use cnn; it opens its own connections to the config database,
            // which has to exist by the time WriteConfig or ReadConfig runs.
            using var connector = new ConfigDatabaseConnector(GetConfigDbConnectionString(defaultDbConnectionString, configDbName));
            if (!creator.IsConfigurationBaseExist(cnn))
            {
                creator.CreateConfigurationBase(cnn);

                using (var ms = new MemoryStream())
                {
                    ConfigurationSerializer.Serialize(ms, configuration);
                    ms.Position = 0;
                    connector.WriteConfig(ms.ToArray(), SettingsKind.Config);
                }
                System.Console.WriteLine("Created configuration base.");
            }
            else
            {
                UpdateConfigDb(connector, configuration);
                System.Console.WriteLine("Updated configuration base.");
            }
        }

        /// <summary>
        /// Merges the given configuration into the stored one instead of replacing it. The listed
        /// scalar settings are overwritten, stored fields that are not listed are kept, and
        /// Databases and AdministratorsPg are merged entry by entry.
        /// </summary>
        public static void UpdateConfigDb(IConfigDatabaseConnector connector, Configuration configuration)
        {
            var currentConfig = connector.ReadConfig();

            currentConfig.RedisConnectionString = configuration.RedisConnectionString;
            currentConfig.RabbitMqConfig = configuration.RabbitMqConfig;
            currentConfig.IsExtendedLoggingEnabled = configuration.IsExtendedLoggingEnabled;
            currentConfig.IsAutomationLoggingEnabled = configuration.IsAutomationLoggingEnabled;
            currentConfig.CheckChangeCreator = configuration.CheckChangeCreator;
            currentConfig.IsFileReadJournalingEnabled = configuration.IsFileReadJournalingEnabled;
            currentConfig.IgnoreUserActionsLogging = configuration.IgnoreUserActionsLogging;
            currentConfig.IgnoreAdminActionsLogging = configuration.IgnoreAdminActionsLogging;
            currentConfig.AuthenticationMode = configuration.AuthenticationMode;
            currentConfig.InputLimits = configuration.InputLimits;

            // Databases are matched by Id, and a replaced entry moves to the end of the list. For
            // example, a stored [A(id1), B(id2)] merged with [B'(id2)] gives [A, B'].
            foreach (var db in configuration.Databases)
            {
                currentConfig.Databases.RemoveAll(x => x.Id == db.Id);
                currentConfig.Databases.Add(db);
            }

            // Administrators are matched by Login in the same way; stored logins that are absent
            // from the new configuration stay.
            foreach (var admin in configuration.AdministratorsPg)
            {
                currentConfig.AdministratorsPg.RemoveAll(x => x.Login == admin.Login);
                currentConfig.AdministratorsPg.Add(admin);
            }

            using (var ms = new MemoryStream())
            {
                ConfigurationSerializer.Serialize(ms, currentConfig);
                ms.Position = 0;
                connector.WriteConfig(ms.ToArray(), SettingsKind.Config);
            }
        }

        /// <summary>
        /// Copies the connection string with only the Database key changed, then splits the
        /// password off into its encrypted form.
        /// </summary>
        private static PgConnectionString GetConfigDbConnectionString(string connectionString, string configDbName)
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString)
            {
                Database = configDbName
            };

            return ConnectionSettings.GetPgConnectionString(builder.ToString());
        }
    }
}
