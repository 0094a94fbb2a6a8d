/*
 * Runs the PostgresMigration program by loading its assembly and invoking its entry point with
 * command-line arguments, captures everything it prints, and then checks both the printed lines
 * and what ended up in PostgreSQL. MigrationSource builds the SQLite database and settings file to
 * migrate in a temporary folder, and the migrated database is read through the same storage pool
 * the server uses. The Console collection keeps these tests from running in parallel with the
 * other tests in that collection, which matters because Run swaps the process-wide Console.Out and
 * Console.Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Core;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// Runs PostgresMigration (063) from its start, as a user does, on a SQLite database the server's
    /// code made, against the local PostgreSQL (.ci/postgres), and reads the result back through the
    /// PostgreSQL connector. Drops its databases and deletes its files afterwards.
    /// </summary>
    [Collection("Console")]
    public sealed class PostgresMigrationTests : IAsyncLifetime
    {
        /// <summary>
        /// The same server choice as the connector tests: PILOT_TEST_PG when it is set and not
        /// empty, otherwise the local default.
        /// </summary>
        private static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        /// <summary>
        /// The exact text the program prints for bad arguments, double space included; the tests
        /// compare it after Trim.
        /// </summary>
        private const string IncorrectParameters = "Incorrect  parameters. See documentation for more details";

        private readonly string _name = "pilot_mig_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Holds the SQLite files and the settings file; DisposeAsync deletes it whole.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pilot_mig_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Nothing is set up ahead; each test makes its own source.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            NpgsqlConnection.ClearAllPools();
            // SQLite pools are cleared so that pooled handles on the files under _folder do not
            // block deleting the folder.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            await using (var server = new NpgsqlConnection(ServerConnectionString))
            {
                await server.OpenAsync();
                // Both names are tried even when a test failed early; the catch skips a database
                // that was never created.
                foreach (var name in new[] { _name, _name + "_config" })
                {
                    using var delete = new DeleteDatabaseCommand(server);
                    try
                    {
                        await delete.DeleteAsync(name);
                    }
                    catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.InvalidCatalogName)
                    {
                        // Not created.
                    }
                }
            }
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Calls the program's Main with these arguments and returns what it printed.
        /// </summary>
        private static string Run(params string[] args)
        {
            // The entry point is found by assembly name, so the program runs in this process with
            // the given arguments as its Main would from a command line.
            var main = Assembly.Load("PostgresMigration").EntryPoint;
            var output = new StringWriter();
            var error = new StringWriter();
            // Both writers are restored in finally, so an exception thrown out of Main still
            // leaves the console as it was.
            var (oldOut, oldError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            // Standard output comes first, then standard error, joined into one string that the
            // tests search.
            return output.ToString() + error;
        }

        private string ConnectionStringOf(string database) =>
            new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = database }.ToString();

        /// <summary>
        /// A version older than the one PostgresMigration reads.
        /// </summary>
        private const int OlderVersion = 20190524;

        [Fact]
        public async Task A_database_made_by_the_server_is_migrated_and_its_object_person_and_type_read_back()
        {
            var source = await MigrationSource.CreateAsync(_folder, _name);

            // The arguments are the settings file, the server connection string, an empty third
            // argument and the configuration database name; the version test passes an empty name
            // instead.
            var printed = Run(source.SettingsFile, ServerConnectionString, "", _name + "_config");

            Assert.Contains($"Migration of {_name} completed.", printed);
            var connectionData = new PgConnectionData
            {
                PgConnectionString = ConnectionSettings.GetPgConnectionString(ConnectionStringOf(_name)),
                DatabaseName = _name
            };
            using (var connection = new NpgsqlConnection(connectionData.ConnectionString))
            {
                connection.Open();
                var builder = new NpgsqlDataSourceBuilder(connectionData.ConnectionString);
                // As in the server, the search path is set to the schema the migrated database
                // reports before the pool is built.
                builder.ConnectionStringBuilder.SearchPath = new LoadSchema(connection).Load();
                using var dataSource = builder.Build();
                using var pool = new ServerStoragePoolPg(dataSource, new ServerInheritableAccessApplier(), null, null);

                var read = await pool.Reader.LoadObjectAsync(source.Object.Id);
                // The object MigrationSource wrote into SQLite must read back equal after the
                // move, with the diff as the failure message.
                Assert.True(Comparer.AreEqual(source.Object, read), Comparer.Compare(source.Object, read).ToString());
                var (person, _) = await pool.Reader.LoadPersonAsync(source.Person.Login);
                Assert.Equal(source.Person.DisplayName, person.DisplayName);
                Assert.Contains((await pool.Reader.LoadMetadataAsync()).Types, t => t.Id == source.Type.Id && t.Name == source.Type.Name);
                // The migrated database keeps its source's version, MigrationSource.Version.
                Assert.Equal(MigrationSource.Version, await pool.Reader.GetDatabaseVersionAsync());
            }

            using var config = new ConfigDatabaseConnector(ConnectionSettings.GetPgConnectionString(ConnectionStringOf(_name + "_config")));
            // The configuration database lists exactly one database, carrying the Id the source
            // had.
            Assert.Equal(source.DatabaseId, Assert.Single(config.ReadConfig().Databases).Id);
        }

        [Fact]
        public async Task A_chat_message_stored_without_a_server_date_is_migrated_without_one()
        {
            var source = await MigrationSource.CreateAsync(_folder, _name);
            var messageId = Guid.NewGuid();
            // The messages database is a separate SQLite file whose name DatabaseSettings derives
            // from the main database file.
            using (var messages = new System.Data.SQLite.SQLiteConnection("Data Source=" + DatabaseSettings.GetMessagesDatabaseFilename(source.DatabaseFile)))
            {
                messages.Open();
                using var insert = new System.Data.SQLite.SQLiteCommand(
                    "INSERT INTO chats (id, name, description, creator_id, type, creation_date_utc) VALUES (@chat, 'Drawings', '', @person, 0, @date);" +
                    "INSERT INTO messages (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, type) VALUES (@message, NULL, @person, NULL, @date, @chat, 0);", messages);
                insert.Parameters.AddWithValue("@chat", Guid.NewGuid());
                insert.Parameters.AddWithValue("@message", messageId);
                insert.Parameters.AddWithValue("@person", source.Person.Id);
                insert.Parameters.AddWithValue("@date", new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc));
                insert.ExecuteNonQuery();
            }

            var printed = Run(source.SettingsFile, ServerConnectionString, "", _name + "_config");

            Assert.Contains($"Migration of {_name} completed.", printed);
            await using var connection = new NpgsqlConnection(ConnectionStringOf(_name));
            await connection.OpenAsync();
            // The migrated tables live in the schema LoadSchema reports, so the search path is set
            // in the same command before the select.
            using var select = new NpgsqlCommand($"SET search_path TO {new LoadSchema(connection).Load()}; SELECT date_time_server_utc FROM messages WHERE id = @id", connection);
            select.Parameters.AddWithValue("id", messageId);
            // A NULL column comes back from ExecuteScalarAsync as DBNull.Value, not as null or a
            // default date.
            Assert.Equal(DBNull.Value, await select.ExecuteScalarAsync());
        }

        [Fact]
        public async Task Too_few_arguments_a_missing_settings_file_and_a_connection_string_without_a_database_are_refused()
        {
            var source = await MigrationSource.CreateAsync(_folder, _name, OlderVersion);
            // Setting Database to null leaves a connection string that names no database, one of
            // the inputs to be refused.
            var withoutDatabase = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = null }.ToString();

            // Only three arguments here, one fewer than the other runs pass.
            Assert.Equal(IncorrectParameters, Run(source.SettingsFile, ServerConnectionString, "").Trim());
            // A settings file path that does not exist.
            Assert.Equal(IncorrectParameters, Run(Path.Combine(_folder, "missing.xml"), ServerConnectionString, "", "").Trim());
            Assert.Equal(IncorrectParameters, Run(source.SettingsFile, withoutDatabase, "", "").Trim());

            await using var server = new NpgsqlConnection(ServerConnectionString);
            await server.OpenAsync();
            using var exists = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @name", server);
            exists.Parameters.AddWithValue("name", _name);
            // count(*) comes back as a 64-bit integer; zero means none of the refused runs created
            // the target database.
            Assert.Equal(0L, (long)await exists.ExecuteScalarAsync());
        }

        [Fact]
        public async Task A_database_of_another_version_is_refused_before_anything_is_copied()
        {
            // The source is stamped with OlderVersion, so the program's version check fails.
            var source = await MigrationSource.CreateAsync(_folder, _name, OlderVersion);

            var printed = Run(source.SettingsFile, ServerConnectionString, "", "");

            // The target database is created before the version is checked, so its creation is
            // still printed.
            Assert.Contains($"Database {_name} created.", printed);
            Assert.Contains($"Version error. Pilot database version is {OlderVersion}. Expected version is {MigrationSource.Version}", printed);
            // The absence of the metadata line shows the run stopped at the check, before any data
            // was copied.
            Assert.DoesNotContain("Metadata migrated", printed);
            Assert.DoesNotContain($"Migration of {_name} completed.", printed);
        }
    }
}
