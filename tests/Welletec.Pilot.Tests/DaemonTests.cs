/*
 * Runs the daemon against a live PostgreSQL server. One test creates a uniquely named database,
 * fills it, and writes a settings file pointing at it. It then builds the server with its admin
 * pipe and polls that pipe until the database is listed. Finally it loads the database's root
 * object and checks that no error was logged. The other test drives the daemon's command line to
 * add an administrator to a settings file. Each test instance owns a temp folder and a database
 * name, and Dispose removes both, dropping the database only when `_created` says it exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.DataClasses;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The daemon (059) as Program joins it: a settings file read by ServerConfiguration, the server
    /// built by PilotServiceFactory, and the admin pipe answering ServerAdmin's commands.
    /// </summary>
    // Alone: the start asserts that the server's log holds no error, and the other server tests
    // of the run log theirs (refused changes) into the same log.
    [CollectionDefinition("admin pipe", DisableParallelization = true)]
    public sealed class AdminPipeCollection { }

    [Collection("admin pipe")]
    public sealed class DaemonTests : IDisposable
    {
        /// <summary>
        /// PILOT_TEST_PG wins when it is set and non-empty; otherwise a local server is used. The
        /// string names the maintenance database, which is used to create and drop the test
        /// database; the test database's own string is derived from it by swapping Database.
        /// </summary>
        private static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder. It holds
        /// the settings file, the file archive, the index and the reservation settings, and Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("pilot_daemon_").FullName;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens. The name is therefore 43 characters
        /// of letters, digits and underscores, which fits PostgreSQL's 63-character identifier
        /// limit and needs no escaping in the regex below.
        /// </summary>
        private readonly string _name = "pilot_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// This is set only after CreateAsync returns, so Dispose does not try to drop a database
        /// that was never made.
        /// </summary>
        private bool _created;

        /// <summary>
        /// Writes a minimal settings file with one database in the Launched state and WarmUp off.
        /// The database has one writable file archive and an index folder inside the temp folder,
        /// and the file lists no administrators. Every call draws fresh Guids for the database and
        /// the archive. The connection string is pasted into an attribute as is, and the method
        /// returns the file's path.
        /// </summary>
        private string WriteSettings(string connectionString) =>
            WriteFile("settings.xml",
                "<Configuration><Version>10</Version><ServerParamaters HttPort=\"0\" HttpsPort=\"0\" />" +
                "<Databases><DatabaseParameters Name=\"" + _name + "\" Id=\"" + Guid.NewGuid() + "\" State=\"Launched\" WarmUp=\"false\">" +
                "<FileArchiveFolders><FileArchiveParameters Folder=\"" + Path.Combine(_folder, "fa") + "\" Id=\"" + Guid.NewGuid() + "\" IsWritable=\"true\" /></FileArchiveFolders>" +
                "<PgConnectionString ConnectionString=\"" + connectionString + "\" EncryptedPassword=\"\" />" +
                "<IndexPath>" + Path.Combine(_folder, "index") + "</IndexPath></DatabaseParameters></Databases><Administrators /></Configuration>");

        /// <summary>
        /// Overwrites any file of the same name in the test folder and returns its full path.
        /// </summary>
        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A database made as README says (createdb, schema.sql, newDatabase.sql) starts with no
        /// error logged, ServerAdmin's -l lists it, and its root object loads.
        /// </summary>
        [Fact]
        public async Task Daemon_StartedOnADatabaseMadeAsReadmeSays_StartsCleanListsItToServerAdminAndLoadsItsRoot()
        {
            // Uses the same host and credentials but targets the new database, for the schema, the
            // daemon and the direct storage read alike.
            var dbConnectionString = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = _name }.ToString();
            // The role from the connection string becomes the owner of both the database and its
            // schema.
            var owner = new NpgsqlConnectionStringBuilder(ServerConnectionString).Username;
            // This block closes the maintenance connection before the new database is opened.
            await using (var server = new NpgsqlConnection(ServerConnectionString))
            {
                await server.OpenAsync();
                using var creator = new DatabaseCreator(server);
                await creator.CreateAsync(_name, owner);
                _created = true;
            }
            await using (var connection = new NpgsqlConnection(dbConnectionString))
            {
                await connection.OpenAsync();
                using var schemaCreator = new DatabaseSchemaCreator(connection);
                await schemaCreator.CreateSchemaAsync(owner, DatabaseSchemaCreator.SCHEMA_FULL_NAME);
                // newDatabase.sql is read from the test output folder, so it must be copied there
                // at build. Its whole text runs as a single command on the new database.
                await using var newDatabase = new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "newDatabase.sql")), connection);
                await newDatabase.ExecuteNonQueryAsync();
            }
            var settings = WriteSettings(dbConnectionString);
            // Tasks the run's earlier tests left faulted and unobserved are reported when collected
            // (the daemon's Program logs them as errors): collect them before the daemon's log is read.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // With the Error threshold, only Error and Fatal events are kept.
            var errors = new MemoryAppender { Threshold = Level.Error };
            // This is the repository of the assembly that holds PilotServiceFactory. The cast to
            // Hierarchy gives access to Root, which the finally block needs to detach the
            // appender.
            var log = (Hierarchy)LogManager.GetRepository(typeof(PilotServiceFactory).Assembly);
            // Attaches the appender to the root logger. The finally block removes it again, so
            // that later tests in the run do not feed it.
            BasicConfigurator.Configure(log, errors);

            // The same configuration object builds the server and is later asked for the
            // database's id and connection data.
            var configuration = new ServerConfiguration(settings).DatabasesConfiguration;
            try
            {
                // The usings dispose in reverse order (factory, pipe server, then updater), and
                // all before the log is checked. Errors raised during shutdown therefore count
                // too.
                using (var updater = new DaemonServerUpdater())
                using (var pipeAdminServer = new ServicePipeServer())
                using (var factory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, configuration, null,
                           new ReservationSettingsDb(Path.Combine(_folder, "reservationSettings.xml")), new LinuxFileSystemProvider(), new RedisConnectionListenerWrapper()))
                {
                    // Starts the admin pipe; without it, PipeClient has nothing to connect to.
                    factory.GetPipeServer().Start();

                    // The database is opened in the background; ServerAdmin's -l lists it as n/a until
                    // it is Launched, then with its Guid and its one file archive.
                    string answer = null;
                    // Allows up to 300 polls 100 ms apart, about 30 seconds plus connection time.
                    // If the database still reads n/a after that, the regex check below fails on
                    // the last answer.
                    for (var i = 0; i < 300; i++)
                    {
                        // One connection a command, as ServerAdmin makes it.
                        var client = new PipeClient("pilot_server_admin");
                        client.Start(5000);
                        answer = client.SendMessage(new PipeCommand { CommandName = PipeCommandNames.LIST_DATABASES_COMMAND_SHORT });
                        client.Stop();
                        if (!answer.Contains("n/a"))
                            break;
                        await Task.Delay(100);
                    }

                    // Expects a row made of the name, whitespace, the configured Guid, whitespace,
                    // then 1 (the settings' single file archive) followed by whitespace. For
                    // example: "pilot_test_0a1b…  3f2e…-…  1 ".
                    Assert.Matches(_name + @"\s+" + configuration.GetDatabaseId(_name) + @"\s+1\s", answer);
                    // The regex alone would also accept an empty Guid, so this line checks that
                    // the settings produced a real id.
                    Assert.NotEqual(Guid.Empty, configuration.GetDatabaseId(_name));
                    using (var storage = new ServerStorageFactory())
                    {
                        // Reads the database through a separate storage factory, with the
                        // connection data taken from the configuration. It expects the root to
                        // have at least one child after newDatabase.sql.
                        var root = await storage.GetStoragePool(configuration.GetDatabaseConnectionData(_name)).Reader.LoadObjectAsync(DObject.RootId);
                        Assert.NotEmpty(root.Children);
                    }
                }
                // Each event is rendered with its logger name, message and exception text, so a
                // failure shows which logger reported what.
                Assert.Empty(errors.GetEvents().Select(e => e.LoggerName + ": " + e.RenderedMessage + " " + e.GetExceptionString()));
            }
            finally
            {
                // Runs even when an assertion fails, so the appender never outlives this test.
                log.Root.RemoveAppender(errors);
            }
        }

        /// <summary>
        /// The settings file's connection string is never opened here; only the file is read and
        /// rewritten.
        /// </summary>
        [Fact]
        public void DaemonCommand_AddAdministrator_WritesItToTheSettingsFile()
        {
            var settings = WriteSettings("Host=127.0.0.1;Database=unused");

            // RegisterCommands must run before InvokeCommand. The arguments are "-a", the settings
            // path, a login and a password, and InvokeCommand is expected to return true.
            using (var controller = new DaemonCommandsController("Daemon", new CommandSender()))
            {
                controller.RegisterCommands();
                Assert.True(controller.InvokeCommand(new[] { "-a", settings, "admin", "secret" }));
            }

            // Reading the file again shows that the administrator was written to disk. Single
            // checks that exactly one was added to the empty list.
            var admin = new ServerConfiguration(settings).DatabasesConfiguration.Configuration.Administrators.Single();
            Assert.Equal("admin", admin.Login);
            // The file holds a hash, not the password, and PasswordEx.VerifyHash matches it
            // against the plain text.
            Assert.True(PasswordEx.VerifyHash("secret", admin.PasswordHash));
        }

        /// <summary>
        /// Runs synchronously because IDisposable cannot await, so the async delete is blocked on.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_folder, true);
            if (!_created)
                return;
            // Closes pooled connections to the test database, because PostgreSQL refuses to drop a
            // database that still has open sessions.
            NpgsqlConnection.ClearAllPools();
            using var server = new NpgsqlConnection(ServerConnectionString);
            server.Open();
            using var delete = new DeleteDatabaseCommand(server);
            delete.DeleteAsync(_name).GetAwaiter().GetResult();
        }
    }
}
