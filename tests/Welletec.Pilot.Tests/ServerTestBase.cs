/*
 * Gives each test instance its own PostgreSQL database, temporary folder, pipe name and server
 * database name, all made unique with fresh Guids so tests can run side by side. InitializeAsync
 * must run first: it creates the PostgreSQL database and its schema, writes a settings file
 * pointing at a free port, adds the administrator through the daemon command, and then builds the
 * service factory and starts the HTTP server that the connect helpers reach through _url. Every
 * client and service made along the way goes into a shared disposal list, which DisposeAsync
 * empties in reverse before dropping the database and the folder. The remaining helpers log in,
 * wait for a database to launch, and create org units, people and folder changesets for derived
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.Transport;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The server started as the daemon starts it (059 Daemon/Program.cs), for the tests that need
    /// it running: a settings file read by ServerConfiguration, an administrator added by the
    /// daemon's own "-a" command, the services joined by PilotServiceFactory and HttpPilotServer
    /// listening on a free loopback port; a fresh PostgreSQL database for each test, created as
    /// PostgresMigration (063) creates one, and dropped after it.
    /// </summary>
    public abstract class ServerTestBase : IAsyncLifetime
    {
        /// <summary>
        /// A non-empty environment variable overrides the local default; an unset or empty one
        /// falls back to it.
        /// </summary>
        protected static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        protected const string AdminLogin = "admin";
        protected const string AdminPassword = "admin-pass-1";

        /// <summary>
        /// _name is the PostgreSQL database for this instance and is separate from Database further
        /// down, which is the name the server gives an attached database.
        /// </summary>
        protected readonly string _name = "pilot_test_" + Guid.NewGuid().ToString("N");
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), "pilot_test_" + Guid.NewGuid().ToString("N"));
        protected readonly string _pipeName = "pilot_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Owned disposables in creation order; DisposeAsync walks the list backwards, so things
        /// made later are disposed first.
        /// </summary>
        protected readonly List<IDisposable> _toDispose = new List<IDisposable>();
        /// <summary>
        /// Set only once the database exists, so a failure earlier in InitializeAsync doesn't make
        /// DisposeAsync drop a database that was never created.
        /// </summary>
        protected bool _created;
        protected PilotServiceFactory _factory;
        protected HttpPilotServer _server;
        protected string _url;
        protected string ArchiveFolder => Path.Combine(_folder, "FileArchive");

        /// <summary>
        /// Keeps the host, port and credentials of the server string and replaces only the database
        /// name.
        /// </summary>
        protected string ConnectionStringOf(string database) =>
            new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = database }.ToString();

        public async Task InitializeAsync()
        {
            // The connection string's login becomes the owner of both the new database and its
            // schema.
            var owner = new NpgsqlConnectionStringBuilder(ServerConnectionString).Username;
            await using (var server = new NpgsqlConnection(ServerConnectionString))
            {
                await server.OpenAsync();
                using var creator = new DatabaseCreator(server);
                await creator.CreateAsync(_name, owner);
                _created = true;
            }
            // A second connection is needed because the schema belongs in the new database, not in
            // the one the first connection opened.
            await using (var connection = new NpgsqlConnection(ConnectionStringOf(_name)))
            {
                await connection.OpenAsync();
                using var schemaCreator = new DatabaseSchemaCreator(connection);
                await schemaCreator.CreateSchemaAsync(owner, DatabaseSchemaCreator.SCHEMA_FULL_NAME);
            }

            Directory.CreateDirectory(_folder);
            var settings = Path.Combine(_folder, "settings.xml");
            // The same port goes into the settings file and into the server's listening address,
            // so the two agree.
            var port = FreePort();
            // The settings start with no databases and no administrators; the daemon command below
            // adds the administrator.
            File.WriteAllText(settings, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Configuration xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Version>10</Version>
  <ServerParamaters HttPort=""{port}"" HttpsPort=""0"" />
  <DatabasesDefaultFolder>{_folder}</DatabasesDefaultFolder>
  <Databases />
  <Administrators />
</Configuration>
");
            // The daemon's "-a SETTINGS LOGIN PASSWORD" command.
            using (var commands = new DaemonCommandsController("Daemon", new CommandSender()))
            {
                commands.RegisterCommands();
                // ServerConfiguration reads the settings only after this command has written the
                // administrator into them; the assertion stops setup if the command reports
                // failure.
                Assert.True(commands.InvokeCommand(new[] { "-a", settings, AdminLogin, AdminPassword }));
            }

            // Daemon/Program.cs GetFileConfiguration and Main.
            var configuration = new ServerConfiguration(settings).DatabasesConfiguration;
            var reservations = new ReservationSettingsDb(Path.Combine(_folder, "reservationSettings.xml"));
            var updater = new DaemonServerUpdater();
            // The updater and the admin pipe server are handed to the factory but are disposed by
            // this class, after the factory.
            _toDispose.Add(updater);
            var pipeAdminServer = new ServicePipeServer(_pipeName);
            _toDispose.Add(pipeAdminServer);
            _factory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, configuration, null, reservations,
                new LinuxFileSystemProvider(), new RedisConnectionListenerWrapper());
            // The server listens on loopback only; _url points at the same address and port the
            // server was started on.
            _server = _factory.CreateHttpServer();
            _server.Start(new[] { $"http://127.0.0.1:{port}" });
            _url = $"http://127.0.0.1:{port}";
        }

        public async Task DisposeAsync()
        {
            // Disposal runs server, then factory, then the owned list in reverse; the null checks
            // cover an InitializeAsync that failed before these were created.
            _server?.Dispose();
            _factory?.Dispose();
            for (var i = _toDispose.Count - 1; i >= 0; i--)
                _toDispose[i].Dispose();
            // PostgreSQL won't drop a database that still has open sessions, so pooled connections
            // to it are cleared before the drop.
            NpgsqlConnection.ClearAllPools();
            if (_created)
            {
                await using var server = new NpgsqlConnection(ServerConnectionString);
                await server.OpenAsync();
                using var delete = new DeleteDatabaseCommand(server);
                await delete.DeleteAsync(_name);
            }
            // An IOException while removing the folder is swallowed, so leftover files don't fail
            // the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Binding to port 0 makes the OS assign an unused loopback port, which is read back and
        /// released for the server to take.
        /// </summary>
        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A client connection as the programs open one: HttpPilotClient's session on the server.
        /// </summary>
        protected async Task<HttpPilotClient> ConnectAsync()
        {
            // Every client is tracked for disposal, so tests never dispose of the clients they are
            // given.
            var client = new HttpPilotClient(_url);
            _toDispose.Add(client);
            await client.ConnectAsync();
            return client;
        }

        protected async Task<IServerAdminAsyncApi> LoginAdministratorAsync()
        {
            var client = await ConnectAsync();
            // The password is sent in the form EncryptAes produces; the admin API returned belongs
            // to the session that just logged in.
            await client.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            return client.Get<IServerAdminAsyncApi>();
        }

        /// <summary>
        /// Polls up to 200 times with 100 ms between polls, about 20 seconds in all, and returns as
        /// soon as the named database is Launched or Broken; a name missing from the list makes
        /// Single throw.
        /// </summary>
        protected static async Task<DatabaseState> WaitStartedAsync(IServerAdminAsyncApi admin, string name)
        {
            // The server updates and loads an attached database in the background.
            for (var i = 0; i < 200; i++)
            {
                var state = (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == name).State;
                if (state == DatabaseState.Launched || state == DatabaseState.Broken)
                    return state;
                await Task.Delay(100);
            }
            throw new TimeoutException($"The database {name} neither started nor failed");
        }

        protected static async Task<int> CreateOrgUnitAsync(IServerAdminAsyncApi admin, string database, int parent, string title, OrgUnitKind kind)
        {
            // The admin API names the parent of a new unit in Updated.
            var result = await admin.ChangeOrganisationUnitAsync(database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = parent },
                Created = new DOrganisationUnit { Title = title, Kind = kind }
            });
            // CreatedId is read with .Value, so a result without a created id throws.
            return result.CreatedId.Value;
        }

        // A name of its own: the test servers of one run share Redis, over which a server tells
        // the others of a database's changesets by its name.
        protected readonly string Database = "jobs_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// One fixed person login and password, used by every derived test to log in to the
        /// database it creates.
        /// </summary>
        protected const string PersonLogin = "ivanov";
        protected const string PersonPassword = "person-pass-1";

        /// <summary>
        /// The administrator creates a database through the admin API and a person in it, on a
        /// position of a department.
        /// </summary>
        protected async Task<DPerson> CreateDatabaseWithPersonAsync()
        {
            var admin = await LoginAdministratorAsync();
            // The database files go under the test folder and the file archive under
            // ArchiveFolder, both removed by DisposeAsync.
            await admin.CreateDatabase2Async(Database, Path.Combine(_folder, "Databases"), new FileArchiveRecord(ArchiveFolder));
            await WaitStartedAsync(admin, Database);
            var started = (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == Database);
            // The state reason and the initializing error go into the assertion message, so a
            // Broken database shows why it failed.
            Assert.True(started.State == DatabaseState.Launched, started.StateReason + " | " + started.InitializingError);
            return await AddPersonAsync(admin, Database);
        }

        protected static async Task<DPerson> AddPersonAsync(IServerAdminAsyncApi admin, string database)
        {
            // The person is made an admin of the database and then put on a position inside a new
            // department under the root unit; the department comes first because the position
            // needs its id.
            var person = await admin.CreatePersonAsync(database, new DPerson { Login = PersonLogin, DisplayName = "Ivanov", IsAdmin = true }, PersonPassword.EncryptAes());
            var department = await CreateOrgUnitAsync(admin, database, DOrganisationUnit.ROOT_ID, "Design", OrgUnitKind.Department);
            var position = await CreateOrgUnitAsync(admin, database, department, "Engineer", OrgUnitKind.Position);
            await admin.SetPeopleOnPositionAsync(database, new DPersonOnPositionData { PositionId = position, Person = person.Id });
            return person;
        }

        /// <summary>
        /// A changeset creating a project folder (or a folder of the type named) under the root
        /// given; the parent lists the new child in the same changeset.
        /// </summary>
        protected static (DObject, DChangesetData) NewProject(DMetadata metadata, DObject root, int personId, string title, string typeName = "Project_folder")
        {
            // Single throws unless exactly one type has this name.
            var folderType = metadata.Types.Single(t => t.Name == typeName);
            var created = new DObject { Id = Guid.NewGuid(), TypeId = folderType.Id, ParentId = root.Id, CreatorId = personId, Created = DateTime.UtcNow };
            created.Attributes["$Title"] = title;
            // The new context is the root's own context with the root appended; a root with
            // context [A] gives [A, root].
            created.Context.AddRange(root.Context.Append(root.Id));
            var changeset = new DChangesetData { Identity = Guid.NewGuid(), CreatorId = personId };
            changeset.Changes.Add(new DChange(null, created));
            // The parent changes through a before-and-after pair: the original is the old state
            // and the clone, with the new child added, is the new one, both in the same changeset
            // as the creation.
            var newRoot = root.Clone();
            newRoot.Children.Add(new DChild { ObjectId = created.Id, TypeId = created.TypeId });
            changeset.Changes.Add(new DChange(root, newRoot));
            return (created, changeset);
        }
    }
}
