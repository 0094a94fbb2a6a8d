/*
 * Checks for, and creates, the configuration database named in the configured connection string.
 * IsConfigurationBaseExist lists the databases visible through the passed connection and looks for
 * that name. CreateConfigurationBase creates the database, passing the connection string's user
 * name, then opens a separate connection built from the configured connection string and runs the
 * configuration schema script on it. The async helpers are waited on synchronously, so both
 * methods block their caller.
 */
using Welletec.Pilot.Server.Core;
using Npgsql;
using System;
using System.IO.Compression;
using System.Linq;

namespace Welletec.Pilot.PostgresConnector
{
    public class ConfigDatabaseCreator : IConfigDatabaseCreator
    {
        private readonly Server.Core.PgConnectionString _configConnectionString;
        private readonly string _dbName;
        

        public ConfigDatabaseCreator(Server.Core.PgConnectionString configConnectionString)
        {
            _configConnectionString = configConnectionString;
            // The name is read once here, so both public methods use the same database name.
            _dbName = GetDbname();
        }

        public bool IsConfigurationBaseExist(NpgsqlConnection connection)
        {
            using (DatabaseSelector selector = new DatabaseSelector(connection))
            {
                var databases = selector.SelectAsync().GetAwaiter().GetResult();
                return databases.Contains(_dbName);
            }
        }

        public void CreateConfigurationBase(NpgsqlConnection connection)
        {
            string username = GetUsername();
            using (DatabaseCreator creator = new DatabaseCreator(connection))
            {
                creator.CreateAsync(_dbName, username).GetAwaiter().GetResult();
                // The passed connection is used to create the database. The schema script runs on
                // this second connection, which is opened only after CreateAsync has finished.
                using (NpgsqlConnection schemaConnection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
                using (var schemaCreator = new DatabaseSchemaCreator(schemaConnection))
                {
                    schemaConnection.Open();
                    // The second argument names the schema script resource to run, and username is
                    // passed along with it.
                    schemaCreator.CreateSchemaAsync(username, "Welletec.Pilot.PostgresConnector.Schemes.configurationSchema.sql").GetAwaiter().GetResult();
                }
                
            }
        }

        private string GetUsername()
        {
            NpgsqlConnectionStringBuilder connectionStringBuilder = new NpgsqlConnectionStringBuilder(_configConnectionString.ConnectionString);
            return connectionStringBuilder.Username;
        }

        private string GetDbname()
        {
            NpgsqlConnectionStringBuilder connectionStringBuilder = new NpgsqlConnectionStringBuilder(_configConnectionString.ConnectionString);
            return connectionStringBuilder.Database;
        }

    }
}
