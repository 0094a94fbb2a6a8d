/*
 * Reads and writes the PostgreSQL configuration database: settings, license records, schema
 * upgrades and raw commands. Every method builds a new NpgsqlConnection from the stored
 * PgConnectionString, with ConnectionSettings decrypting the password. It opens the connection,
 * passes it to one helper object and blocks on the helper's async call with
 * GetAwaiter().GetResult(). No connection outlives a call, so the instance holds only the
 * connection string and its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    [SimpleServerReader(DatabaseType.Postgres)]
    [SimpleServerWriter(DatabaseType.Postgres)]
    public class ConfigDatabaseConnector : IConfigDatabaseConnector, IDisposable
    {
        /// <summary>
        /// Connection string without the password, plus the password in encrypted form; it is
        /// decrypted again on every call and never kept here in plain form.
        /// </summary>
        private readonly PgConnectionString _configConnectionString;

        public ConfigDatabaseConnector(PgConnectionString configConnectionString)
        {
            _configConnectionString = configConnectionString;
        }

        public void Update(UpdateConfigDbParameters updateParams)
        {
            // ConfigDatabaseUpdater opens its own connection from the decrypted string. GetResult
            // rethrows the original exception rather than an AggregateException, so a failing
            // upgrade script surfaces here as itself.
            var updater = new ConfigDatabaseUpdater(ConnectionSettings.GetConnectionString(_configConnectionString));
            updater.UpdateAsync(updateParams).GetAwaiter().GetResult();
        }

        public PgConnectionString GetConfigDatabasePgConnectionString()
        {
            return _configConnectionString;
        }

        public void WriteLicenseConfig(byte[] bytes, Guid licenseId, string fileName)
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var updater = new LicenseUpdater(connection))
            {
                connection.Open();

                // The license write runs inside a ReadCommitted transaction. If UpdateAsync
                // throws, Commit is skipped, and disposing the uncommitted transaction rolls the
                // write back.
                using var transaction = connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                updater.UpdateAsync(bytes, licenseId, fileName).GetAwaiter().GetResult();

                transaction.Commit();
            }
        }

        public void DeleteLicense()
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var cleaner = new LicenseCleaner(connection))
            {
                connection.Open();

                // Unlike WriteLicenseConfig, no explicit transaction is opened here, so whatever
                // the cleaner executes runs in autocommit mode.
                cleaner.CleanAsync().GetAwaiter().GetResult();
            }
        }

        public void DeleteLicenseConfig(Guid id)
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var remover = new LicenseRemover(connection))
            {
                connection.Open();

                // Also runs without an explicit transaction; only the record matching id is passed
                // to the remover.
                remover.RemoveAsync(id).GetAwaiter().GetResult();
            }
        }

        public void ExecuteCommand(string commandText)
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var command = new NpgsqlCommand(commandText, connection))
            {
                connection.Open();

                // Runs commandText exactly as given, with no parameters; the affected-row count is
                // discarded.
                command.ExecuteNonQuery();
            }
        }

        public void WriteConfig(byte[] configuration, SettingsKind kind)
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var updater = new ConfigurationUpdater(connection))
            {
                connection.Open();
                // The bytes are stored under the given kind without an explicit transaction.
                updater.UpdateAsync(configuration, kind).GetAwaiter().GetResult();
            }
        }

        public Configuration ReadConfig()
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var selector = new ConfigurationSelector(connection))
            {
                connection.Open();

                // Only the SettingsKind.Config text is read and parsed as Configuration XML; a
                // null result makes the StringReader constructor throw ArgumentNullException.
                var data = selector.SelectAsync(SettingsKind.Config).GetAwaiter().GetResult();
                using var stringReader = new StringReader(data);
                var serializer = new XmlSerializer(typeof(Configuration));
                Configuration configuration = (Configuration)serializer.Deserialize(stringReader);
                // Every Configuration returned from here has IsScalabeMode set to true, whatever
                // the stored XML says.
                configuration.IsScalabeMode = true;
                return configuration;
            }
        }

        public string ReadConfigString(SettingsKind kind)
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var selector = new ConfigurationSelector(connection))
            {
                connection.Open();

                // Returns the stored text for any kind as-is, without the XML parsing that
                // ReadConfig does.
                return selector.SelectAsync(kind).GetAwaiter().GetResult();
            }
        }

        public List<(string FileName, string Content)> ReadLicenseConfig()
        {
            using (var connection = new NpgsqlConnection(ConnectionSettings.GetConnectionString(_configConnectionString)))
            using (var selector = new LicenseSelector(connection))
            {
                connection.Open();

                return selector.SelectAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Nothing to release, because no connection or other resource is held between calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
