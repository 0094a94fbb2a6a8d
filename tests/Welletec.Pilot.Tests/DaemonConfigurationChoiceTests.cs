/*
 * Exercises how the daemon's Program picks its configuration: from a settings file argument, from
 * cluster options written to a configuration database, or from parsed cluster options checked at
 * start. Private static members of Program are reached through reflection. Each test gets a fresh
 * temporary folder and a unique database name, and Dispose removes both. Only the configure-mode
 * test needs a reachable PostgreSQL server, and only it sets _created so that Dispose drops its
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Mono.Unix;
using Npgsql;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The configuration choice of the daemon's Program: a settings file argument, or cluster
    /// (scalable) options. The no-argument case reads the system file
    /// /usr/share/WELLETEC/Pilot-Server/settings.xml and is not run here.
    /// </summary>
    public sealed class DaemonConfigurationChoiceTests : IDisposable
    {
        /// <summary>
        /// Uses PILOT_TEST_PG when it is set and non-empty, and otherwise a local server.
        /// </summary>
        private static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("pilot_daemon_cfg_").FullName;
        /// <summary>
        /// The random part keeps parallel or leftover runs from colliding on the database name.
        /// </summary>
        private readonly string _configName = "pilot_test_" + Guid.NewGuid().ToString("N") + "_config";
        private bool _created;

        /// <summary>
        /// Invoke copies out parameters back into the args array, which is how the settings test
        /// reads its two results.
        /// </summary>
        private static object CallProgram(string name, params object[] args) =>
            typeof(Program).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void SettingsFileArgument_GivesThatFilesDatabases_AndReservationsBesideIt()
        {
            var settings = Path.Combine(_folder, "settings.xml");
            File.WriteAllText(settings,
                "<Configuration><Version>10</Version><Databases><DatabaseParameters Name=\"from_file\" Id=\"" + Guid.NewGuid() + "\" />" +
                "</Databases><Administrators /></Configuration>");

            // Slots 1 and 2 receive the configuration and the reservation settings.
            var args = new object[] { settings, null, null };
            CallProgram("GetFileConfiguration", args);
            var configuration = (IDatabasesConfiguration)args[1];
            var reservations = (IReservationSettingsDb)args[2];

            Assert.Equal("from_file", Assert.Single(configuration.Configuration.Databases).Name);
            reservations.Save(new List<DReservation>());
            // Saving writes reservationSettings.xml into the folder that holds the settings file.
            Assert.True(File.Exists(Path.Combine(_folder, "reservationSettings.xml")));
        }

        [Fact]
        public async Task ConfigureMode_WritesTheOptionsToTheConfigurationDatabase_AndStartsNoServer()
        {
            // Set before creation, so Dispose also tries to drop a database whose creation failed.
            // The missing-catalog error is then ignored there.
            _created = true;
            ConfigurationDatabaseWriter.CreateConfigDb(ServerConnectionString, _configName, new Welletec.Pilot.Server.Core.Configuration());
            var configConnectionString = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = _configName }.ToString();
            // Only named in the connection string. No database of that name is created, and the
            // test checks only that the name is stored.
            var dbConnectionString = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = "pilot_cluster_db" }.ToString();
            var archive = Path.Combine(_folder, "fa");

            try
            {
                // Returns once the options are written; a started server would wait for a signal.
                await (Task)CallProgram("Main", (object)new[]
                {
                    "--pgconnectionstring=" + configConnectionString, "--configure=true", "--pg=" + dbConnectionString,
                    "--dbname=cluster_db", "--filearchivepath=" + archive, "--redis=127.0.0.1:6379", "--authmode=ldap"
                });
            }
            finally
            {
                // Program's signal watchers would otherwise keep SIGINT and SIGTERM from the test host.
                foreach (var signal in (UnixSignal[])typeof(Program).GetField("Signals", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                    signal.Dispose();
            }

            var read = new ConfigDatabaseConnector(ConnectionSettings.GetPgConnectionString(configConnectionString)).ReadConfig();
            var database = Assert.Single(read.Databases);
            Assert.Equal("cluster_db", database.Name);
            // The stored connection string goes through ConnectionSettings.GetConnectionString
            // before its Database is read.
            Assert.Equal("pilot_cluster_db", new NpgsqlConnectionStringBuilder(ConnectionSettings.GetConnectionString(database.PgConnectionString)).Database);
            Assert.Equal(archive, Assert.Single(database.FileArchiveFolders).Folder);
            Assert.Equal("127.0.0.1:6379", read.RedisConnectionString.ConnectionString);
            Assert.Equal(AuthenticationMode.Ldap, read.AuthenticationMode);
        }

        [Fact]
        public void ClusterOptions_WithConfigureFalseAfterTheIndexPath_KeepTheIndexPathAndPassTheStartCheck()
        {
            var index = Path.Combine(_folder, "index");
            // As Main parses them and GetScalableConfiguration checks them.
            var param = StartupCommandController.GetServerStartupParameters(new[]
            {
                "--pgconnectionstring=" + new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = _configName },
                "--indexpath=" + index, "--configure=false"
            });
            // The test fails if this check throws on the parsed parameters.
            StartupCommandController.ValidateStartParamScale(param);

            // The configure flag after --indexpath does not drop the index path.
            Assert.False(param.IsConfigureMode);
            Assert.Equal(index, param.IndexPath);
        }

        public void Dispose()
        {
            // The folder is always deleted. The database step runs only when a test created one.
            Directory.Delete(_folder, true);
            if (!_created)
                return;
            // Clears pooled connections to the config database, since PostgreSQL refuses to drop a
            // database that still has connections open.
            NpgsqlConnection.ClearAllPools();
            using var server = new NpgsqlConnection(ServerConnectionString);
            server.Open();
            using var delete = new DeleteDatabaseCommand(server);
            try
            {
                // Dispose is synchronous, so the delete is waited on in place.
                delete.DeleteAsync(_configName).GetAwaiter().GetResult();
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.InvalidCatalogName)
            {
                // Creating it failed.
            }
        }
    }
}
