/*
 * Manages a PostgreSQL configuration database whose name and user are taken from the given
 * connection string. Existence checks and creation run over a connection the caller passes in.
 * Reads and writes each build, open and dispose their own connection from the stored connection
 * string. Creation makes the database and then applies a schema script, so reads and writes
 * presume that creation or an existence check came first.
 */
using System.Linq;
using Npgsql;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    
    public class ConfigurationDatabaseConnector : IConfigurationDatabaseConnector
    {
        private readonly PgConnectionString _configConnectionString;
        private readonly string _dbName;

        public ConfigurationDatabaseConnector(PgConnectionString configConnectionString)
        {
            _configConnectionString = configConnectionString;
            // The name is parsed once here and reused by the existence check and creation; the
            // connection string is readonly, so it cannot change later.
            _dbName = GetDbname();
        }

        public bool IsConfigurationBaseExist(NpgsqlConnection connection)
        {
            using (var databaseSelector = new DatabaseSelector(connection))
            {
                // LINQ Contains tests membership, so the name must match an entry returned by the
                // selector exactly.
                return databaseSelector.Select().Contains(_dbName);
            }
        }

        public void CreateConfigurationBase(NpgsqlConnection connection)
        {
            // The user name is parsed from the same connection string and passed to both the
            // database creator and the schema script.
            var dbUserName = GetUsername();
            using (var databaseCreator = new DatabaseCreator(connection))
            {
                databaseCreator.Create(_dbName, dbUserName);

                // The schema is applied over a separate connection built from the configuration
                // connection string, not over the caller's connection used to create the database.
                using (var newConnection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
                {
                    using (var schemaCreator = new DatabaseSchemaCreator(newConnection))
                    {
                        newConnection.Open();
                        schemaCreator.Execute(dbUserName, "Welletec.Pilot.PostgresConnector.Schemes.configurationSchema.sql");
                    }
                }
            }
        }

        public void WriteConfig(Configuration configuration)
        {
            // No connection is kept between calls, and each one is disposed when the call returns
            // or throws.
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            {
                using (var configurationUpdater = new ConfigurationUpdater(connection))
                {
                    connection.Open();
                    configurationUpdater.Execute(configuration);
                }
            }
        }

        public Configuration ReadConfig()
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            {
                using (var configurationSelector = new ConfigurationSelector(connection))
                {
                    connection.Open();
                    return configurationSelector.Select();
                }
            }
        }

        public string ReadConfigString()
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            {
                using (var configurationSelector = new ConfigurationSelector(connection))
                {
                    connection.Open();
                    // Returns the selector's string form rather than a parsed Configuration.
                    return configurationSelector.SelectString();
                }
            }
        }

        private string GetUsername()
        {
            return new NpgsqlConnectionStringBuilder(_configConnectionString.ConnectionString).Username;
        }

        private string GetDbname()
        {
            return new NpgsqlConnectionStringBuilder(_configConnectionString.ConnectionString).Database;
        }

        #region IDisposable

        /// <summary>
        /// Left empty because no field holds a connection or other disposable resource.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
