/*
 * Runs the PostgreSQL connector against a live server: database creation and update, object and
 * changeset storage, message sequencing, the configuration database and the admin journal. Each
 * test gets a database with a unique name. InitializeAsync creates it and its schema,
 * StartDatabase locks and updates it as the server's start does, and OpenStoragePool then builds a
 * data source on the schema that update produced, so a test must call StartDatabase before
 * OpenStoragePool. Every database a test creates is listed in _created so DisposeAsync can drop
 * it, after that method has released the data source and cleared Npgsql's pools so that no open
 * connection keeps the database in use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.AdminJournal;
using Welletec.Pilot.Server.Core;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// Runs the PostgreSQL connector against a real server (.ci/postgres starts one): each test gets
    /// a fresh database, created and opened the way the server and the migration tool do, and drops
    /// it afterwards.
    /// </summary>
    public sealed class PostgresConnectorTests : IAsyncLifetime
    {
        /// <summary>
        /// The `is { Length: &gt; 0 }` pattern is false for both null and an empty string, so an
        /// unset or empty PILOT_TEST_PG falls back to the local default.
        /// </summary>
        private static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        /// <summary>
        /// The version StartDatabase hands the updater by default; the schema the update creates is
        /// named "dbp" followed by this version, and starting with a lower version is refused.
        /// </summary>
        private static readonly Version ServerVersion = new Version(26, 1, 0, 0);

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so the name stays a plain identifier
        /// that PostgreSQL accepts as a database name; xUnit builds a new instance per test, so
        /// each test gets its own database.
        /// </summary>
        private readonly string _name = "pilot_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The new database and its schema are owned by the user the server connection string logs
        /// in as.
        /// </summary>
        private readonly string _owner = new NpgsqlConnectionStringBuilder(ServerConnectionString).Username;
        /// <summary>
        /// Names to drop in DisposeAsync; configuration databases are added before they are
        /// created, so one whose creation failed halfway is still dropped.
        /// </summary>
        private readonly List<string> _created = new List<string>();
        /// <summary>
        /// Set only by OpenStoragePool; the message tests open raw connections from it, so they
        /// must open the pool first.
        /// </summary>
        private NpgsqlDataSource _dataSource;

        /// <summary>
        /// Keeps the host, port and credentials of the server string and replaces only the
        /// database.
        /// </summary>
        private string ConnectionStringOf(string database) =>
            new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = database }.ToString();

        /// <summary>
        /// A new instance on each read; OpenStoragePool takes its ConnectionString, and the updater
        /// gets it whole.
        /// </summary>
        private PgConnectionData ConnectionData => new PgConnectionData
        {
            PgConnectionString = ConnectionSettings.GetPgConnectionString(ConnectionStringOf(_name)),
            DatabaseName = _name
        };

        /// <summary>
        /// Creates the database and its schema as PostgresMigration (063) does.
        /// </summary>
        public async Task InitializeAsync()
        {
            // The new database does not exist yet, so it is created over a connection to the
            // database named in the server string.
            await using (var server = new NpgsqlConnection(ServerConnectionString))
            {
                await server.OpenAsync();
                using var creator = new DatabaseCreator(server);
                await creator.CreateAsync(_name, _owner);
                _created.Add(_name);
            }
            // The schema is created over a connection to the new database itself, for the same
            // owner.
            await using var connection = new NpgsqlConnection(ConnectionStringOf(_name));
            await connection.OpenAsync();
            using var schemaCreator = new DatabaseSchemaCreator(connection);
            await schemaCreator.CreateSchemaAsync(_owner, DatabaseSchemaCreator.SCHEMA_FULL_NAME);
        }

        public async Task DisposeAsync()
        {
            // Null when the test never opened a pool.
            _dataSource?.Dispose();
            // Idle pooled connections to the test database would keep it in use and make the drop
            // fail, so all pools are cleared first.
            NpgsqlConnection.ClearAllPools();
            await using var server = new NpgsqlConnection(ServerConnectionString);
            await server.OpenAsync();
            foreach (var name in _created)
            {
                using var delete = new DeleteDatabaseCommand(server);
                try
                {
                    // A database the test never got to create raises InvalidCatalogName, which is
                    // swallowed so that the other names are still dropped.
                    await delete.DeleteAsync(name);
                }
                catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.InvalidCatalogName)
                {
                    // The test failed before creating it.
                }
            }
        }

        /// <summary>
        /// The server's start of a database (DatabaseManager.InitDatabase): lock, then update.
        /// </summary>
        private void StartDatabase(Version serverVersion)
        {
            // The lock factory takes the database before the update; a server version lower than
            // the one the database holds makes this throw PilotServerOfflineException.
            using var updater = new PgDatabaseUpdater(ConnectionData, () => { }, new List<IFileArchiveParameter>(), serverVersion, new LockDatabaseCommandFactory());
            updater.PrepareDatabase();
            updater.Update(Guid.NewGuid(), int.MaxValue);
        }

        /// <summary>
        /// The storage pool as ServerStorageFactory (051) builds it: a data source whose search path
        /// is the schema LoadSchema finds.
        /// </summary>
        private IServerStoragePool OpenStoragePool()
        {
            var connectionString = ConnectionData.ConnectionString;
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                var builder = new NpgsqlDataSourceBuilder(connectionString);
                // LoadSchema needs an open connection to find the schema, so a short-lived one is
                // opened only for that; putting the result in the search path lets connections
                // from the data source reach tables such as chats by their unqualified names.
                builder.ConnectionStringBuilder.SearchPath = new LoadSchema(connection).Load();
                _dataSource = builder.Build();
            }
            return new ServerStoragePoolPg(_dataSource, new ServerInheritableAccessApplier(), null, null);
        }

        /// <summary>
        /// Saves one change as DatabaseLogic.WriteChangesAsync does: the object with the LastChange
        /// its stored state had, then the changeset that stamps it.
        /// </summary>
        private static Task<long> WriteAsync(IServerStoragePool pool, DObject old, DObject @new)
        {
            return pool.UseWriterAsync(async (writer, journal) =>
            {
                // The long is the LastChange the writer expects to find stored: 0 for a first
                // write, where old is null, otherwise old's LastChange, so a mismatch is refused
                // as a concurrent change.
                var items = new List<(DChange, long)> { (new DChange(old, @new), old?.LastChange ?? 0) };
                await writer.UpdateObjectsAsync(items);
                // The objects and the changeset that stamps them are written in the same writer
                // callback; the returned long is the new changeset's number.
                return await writer.UpdateChangesetAsync(new DChangeset(Guid.NewGuid(), new[] { @new.Id }), items);
            });
        }

        /// <summary>
        /// Three attribute kinds (string, integer, UTC date) and two children, so the round trip
        /// compares each of them.
        /// </summary>
        private static DObject NewObject()
        {
            var obj = new DObject
            {
                Id = Guid.NewGuid(),
                TypeId = 7,
                ParentId = DObject.RootId,
                CreatorId = 1,
                Created = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc)
            };
            obj.Attributes["name"] = "Drawing A-1";
            obj.Attributes["sheets"] = 12;
            obj.Attributes["due"] = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc);
            obj.Children.Add(new DChild { ObjectId = Guid.NewGuid(), TypeId = 8 });
            obj.Children.Add(new DChild { ObjectId = Guid.NewGuid(), TypeId = 9 });
            return obj;
        }

        [Fact]
        public async Task An_object_written_to_a_new_database_reads_back_equal()
        {
            StartDatabase(ServerVersion);
            using var pool = OpenStoragePool();
            var obj = NewObject();

            var changesetId = await WriteAsync(pool, null, obj);

            var read = await pool.Reader.LoadObjectAsync(obj.Id);
            Assert.Equal(changesetId, read.LastChange);
            // Comparer.Compare's result is the failure message, so a mismatch shows which fields
            // differ.
            Assert.True(Comparer.AreEqual(obj, read), Comparer.Compare(obj, read).ToString());
        }

        [Fact]
        public async Task Each_changeset_is_numbered_in_turn_and_read_back_with_its_identity()
        {
            StartDatabase(ServerVersion);
            using var pool = OpenStoragePool();
            var obj = NewObject();
            // Writing obj stamps it with this changeset's number, which later writes pass on as
            // the expected LastChange.
            var first = await WriteAsync(pool, null, obj);
            var edited = obj.Clone();
            edited.Attributes["sheets"] = 13;

            var second = await WriteAsync(pool, obj, edited);

            // Consecutive changesets are numbered one apart, for example 5 and then 6.
            Assert.Equal(first + 1, second);
            var changesets = await pool.Reader.LoadChangesetsAsync(first, second);
            Assert.Equal(new[] { first, second }, new[] { changesets[0].Id, changesets[1].Id });
            var last = await pool.Reader.GetLastChangesetAsync();
            Assert.Equal(second, last.Id);
            // Looking a changeset up by its identity Guid returns one equal to the changeset read
            // by number.
            Assert.Equal(last, await pool.Reader.FindChangesetByIdentityAsync(last.Identity));
            Assert.Equal(new[] { obj.Id }, last.Changed);
            Assert.Equal(13L, (await pool.Reader.LoadObjectAsync(obj.Id)).Attributes["sheets"].IntValue);
        }

        [Fact]
        public async Task A_change_made_from_a_stale_state_is_refused_and_leaves_the_object_as_it_was()
        {
            StartDatabase(ServerVersion);
            using var pool = OpenStoragePool();
            var obj = NewObject();
            await WriteAsync(pool, null, obj);
            // A copy that still carries the first changeset's LastChange, taken before the edit is
            // written.
            var stale = obj.Clone();
            var edited = obj.Clone();
            edited.Attributes["name"] = "Drawing A-2";
            await WriteAsync(pool, obj, edited);
            var late = stale.Clone();
            late.Attributes["name"] = "Drawing A-3";

            // The stored object now carries the second changeset, so the LastChange passed with
            // stale no longer matches and the write throws.
            await Assert.ThrowsAsync<ConcurrentObjectChangeException>(() => WriteAsync(pool, stale, late));

            var read = await pool.Reader.LoadObjectAsync(obj.Id);
            Assert.Equal("Drawing A-2", read.Attributes["name"].StrValue);
            // The refused write added no changeset: the last one is still the edit's.
            Assert.Equal(edited.LastChange, (await pool.Reader.GetLastChangesetAsync()).Id);
        }

        [Fact]
        public async Task Starting_a_new_database_stamps_its_id_and_server_version_and_an_older_server_is_refused()
        {
            StartDatabase(ServerVersion);

            using var pool = OpenStoragePool();
            Assert.NotEqual(Guid.Empty, await pool.Reader.GetDatabaseIdAsync());
            Assert.Equal(20261026L, await pool.Reader.GetDatabaseVersionAsync());
            await using (var connection = new NpgsqlConnection(ConnectionData.ConnectionString))
            {
                connection.Open();
                Assert.Equal("dbp" + ServerVersion, new LoadSchema(connection).Load());
            }
            // The same database started by a lower server version is refused.
            Assert.Throws<Welletec.Pilot.DataClasses.PilotServerOfflineException>(() => StartDatabase(new Version(25, 0, 0, 0)));
        }

        [Fact]
        public async Task The_configuration_database_is_created_and_its_settings_read_back()
        {
            var configName = _name + "_config";
            var configuration = new Configuration
            {
                DefaultDbName = _name,
                IsExtendedLoggingEnabled = true,
                Databases = new List<DatabaseParameters> { new DatabaseParameters { Id = Guid.NewGuid(), Name = _name } },
                AdministratorsPg = new List<ServerAdministratorPg> { new ServerAdministratorPg { Id = Guid.NewGuid(), Login = "root", DisplayName = "Root" } }
            };

            // Added before creation so that a failure inside CreateConfigDb still leaves the
            // database to be dropped.
            _created.Add(configName);
            ConfigurationDatabaseWriter.CreateConfigDb(ServerConnectionString, configName, configuration);

            var pgConnectionString = ConnectionSettings.GetPgConnectionString(ConnectionStringOf(configName));
            using var connector = new ConfigDatabaseConnector(pgConnectionString);
            var read = connector.ReadConfig();
            Assert.Equal(_name, read.DefaultDbName);
            Assert.True(read.IsExtendedLoggingEnabled);
            Assert.Equal(configuration.Databases[0].Id, Assert.Single(read.Databases).Id);
            Assert.Equal("root", Assert.Single(read.AdministratorsPg).Login);
        }

        /// <summary>
        /// Two connections add new messages at once: the second waits until the first commits and
        /// takes the next sequence number.
        /// </summary>
        [Fact]
        public async Task Messages_added_at_once_on_two_connections_get_sequences_in_turn()
        {
            StartDatabase(ServerVersion);
            using var pool = OpenStoragePool();
            await using var first = await _dataSource.OpenConnectionAsync();
            await using var second = await _dataSource.OpenConnectionAsync();
            var chatId = Guid.NewGuid();
            // Inserted outside any transaction, so the chat row is committed at once and visible
            // to the second connection; the messages of both connections belong to this chat.
            await using (var chat = new NpgsqlCommand("insert into chats (id, creator_id, type, creation_date_utc) values (@id, 1, 0, now())", first))
            {
                chat.Parameters.AddWithValue("id", chatId);
                await chat.ExecuteNonQueryAsync();
            }
            DataClasses.DMessage Message() => new DataClasses.DMessage { Id = Guid.NewGuid(), ChatId = chatId, CreatorId = 1, LocalDate = DateTime.UtcNow, ServerDate = DateTime.UtcNow, Type = DataClasses.MessageType.TextMessage };
            using var firstUpdater = new MessageWithSequenceUpdater(first);
            using var secondUpdater = new MessageWithSequenceUpdater(second);

            // Only the first connection is in a transaction; its update holds what the second
            // update needs until the commit.
            await using var transaction = await first.BeginTransactionAsync();
            Assert.Equal(1L, await firstUpdater.UpdateAsync(Message()));
            // Not awaited here: the second update stays blocked in the database until the commit
            // below, so awaiting it first would never return.
            var secondSequence = secondUpdater.UpdateAsync(Message());
            await transaction.CommitAsync();

            // Once the commit has run, the second update goes on and takes the sequence that
            // follows the first's.
            Assert.Equal(2L, await secondSequence);
        }

        /// <summary>
        /// A message first stored without a sequence and sent again with one gets 0 back, the
        /// stored row having no sequence.
        /// </summary>
        [Fact]
        public async Task A_message_stored_without_a_sequence_and_sent_again_with_one_returns_no_sequence()
        {
            StartDatabase(ServerVersion);
            using var pool = OpenStoragePool();
            await using var connection = await _dataSource.OpenConnectionAsync();
            var chatId = Guid.NewGuid();
            await using (var chat = new NpgsqlCommand("insert into chats (id, creator_id, type, creation_date_utc) values (@id, 1, 0, now())", connection))
            {
                chat.Parameters.AddWithValue("id", chatId);
                await chat.ExecuteNonQueryAsync();
            }
            var message = new DataClasses.DMessage { Id = Guid.NewGuid(), ChatId = chatId, CreatorId = 1, LocalDate = DateTime.UtcNow, ServerDate = DateTime.UtcNow, Type = DataClasses.MessageType.TextMessage };
            // Stores the message with no sequence; the second updater below is given the same
            // message Id.
            using (var withoutSequence = new MessageUpdaterWithoutSequence(connection))
                await withoutSequence.UpdateAsync(message);
            using var withSequence = new MessageWithSequenceUpdater(connection);

            Assert.Equal(0L, await withSequence.UpdateAsync(message));
        }

        /// <summary>
        /// An exclusive message write asked for while an ordinary one is running waits until the
        /// ordinary one has finished.
        /// </summary>
        [Fact]
        public async Task An_exclusive_message_write_waits_for_a_running_ordinary_write()
        {
            StartDatabase(ServerVersion);
            using var serverPool = OpenStoragePool();
            // The message pool uses the data source OpenStoragePool built; serverPool is kept open
            // only so that data source exists.
            using var pool = new MessagesStoragePoolPg(_dataSource);
            var release = new TaskCompletionSource<bool>();
            // The ordinary write is held inside its callback until release completes.
            var ordinary = pool.UseWriterAsync(async writer => await release.Task);

            var exclusive = pool.UseExclusiveWriterAsync(writer => Task.FromResult(true));

            // Task.WhenAny returns the two-second delay because the exclusive write is still
            // waiting for the ordinary one.
            Assert.NotSame(exclusive, await Task.WhenAny(exclusive, Task.Delay(TimeSpan.FromSeconds(2))));
            // Releasing the ordinary write lets it finish, after which the exclusive write runs
            // and returns its callback's true.
            release.SetResult(true);
            await ordinary;
            Assert.True(await exclusive);
        }

        /// <summary>
        /// The administrators' journal of a cluster server (AdminJournalPg on the configuration
        /// database, as PilotServiceFactory makes it): entries asked for by IP address are those
        /// logged from that address.
        /// </summary>
        [Fact]
        public async Task The_admin_journal_asked_for_one_ip_address_returns_only_the_entries_from_it()
        {
            var configName = _name + "_config";
            _created.Add(configName);
            ConfigurationDatabaseWriter.CreateConfigDb(ServerConnectionString, configName, new Configuration { DefaultDbName = _name });
            using var journal = new AdminJournalPg(ConnectionSettings.GetPgConnectionString(ConnectionStringOf(configName)));
            // The journal is initialized before any event is logged.
            await journal.InitializeAsync();
            var now = DateTime.UtcNow;
            await journal.LogEventAsync(AdminEventKind.Login, "root", "10.0.0.1", now);
            await journal.LogEventAsync(AdminEventKind.Login, "root", "10.0.0.2", now);

            // Every filter but the IP address is null; only the entry logged from the second
            // address is expected back.
            var actions = await journal.GetAdminActionsAsync(null, "10.0.0.2", null, null, null, null, 100);

            Assert.Equal("10.0.0.2", Assert.Single(actions).Ip);
        }
    }
}
