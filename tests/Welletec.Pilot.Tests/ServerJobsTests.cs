using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.Transport;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The server started as the daemon starts it (059 Daemon/Program.cs): a settings file read by
    /// ServerConfiguration, an administrator added by the daemon's own "-a" command, the services
    /// joined by PilotServiceFactory and HttpPilotServer listening on a free loopback port. Clients
    /// talk to it through the transport's marshaller (022) and the API contracts (035). Each test
    /// gets a fresh PostgreSQL database, created as PostgresMigration (063) creates one, and drops it.
    /// The settings list no database: one listed there is not opened yet (its connection data is
    /// never built from the settings, issue 5), so the test attaches it through the admin API.
    /// </summary>
    public sealed class ServerJobsTests : IAsyncLifetime
    {
        private static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        private const string AdminLogin = "admin";
        private const string AdminPassword = "admin-pass-1";

        private readonly string _name = "pilot_test_" + Guid.NewGuid().ToString("N");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pilot_test_" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        private bool _created;
        private PilotServiceFactory _factory;
        private HttpPilotServer _server;
        private string _url;
        private string ArchiveFolder => Path.Combine(_folder, "FileArchive");

        private string ConnectionStringOf(string database) =>
            new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = database }.ToString();

        public async Task InitializeAsync()
        {
            var owner = new NpgsqlConnectionStringBuilder(ServerConnectionString).Username;
            await using (var server = new NpgsqlConnection(ServerConnectionString))
            {
                await server.OpenAsync();
                using var creator = new DatabaseCreator(server);
                await creator.CreateAsync(_name, owner);
                _created = true;
            }
            await using (var connection = new NpgsqlConnection(ConnectionStringOf(_name)))
            {
                await connection.OpenAsync();
                using var schemaCreator = new DatabaseSchemaCreator(connection);
                await schemaCreator.CreateSchemaAsync(owner, DatabaseSchemaCreator.SCHEMA_FULL_NAME);
            }

            Directory.CreateDirectory(_folder);
            var settings = Path.Combine(_folder, "settings.xml");
            var port = FreePort();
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
                Assert.True(commands.InvokeCommand(new[] { "-a", settings, AdminLogin, AdminPassword }));
            }

            // Daemon/Program.cs GetFileConfiguration and Main.
            var configuration = new ServerConfiguration(settings).DatabasesConfiguration;
            var reservations = new ReservationSettingsDb(Path.Combine(_folder, "reservationSettings.xml"));
            var updater = new DaemonServerUpdater();
            _toDispose.Add(updater);
            var pipeAdminServer = new ServicePipeServer("pilot_test_" + Guid.NewGuid().ToString("N"));
            _toDispose.Add(pipeAdminServer);
            _factory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, configuration, null, reservations,
                new LinuxFileSystemProvider(), new RedisConnectionListenerWrapper());
            _server = _factory.CreateHttpServer();
            _server.Start(new[] { $"http://127.0.0.1:{port}" });
            _url = $"http://127.0.0.1:{port}";
        }

        public async Task DisposeAsync()
        {
            _server?.Dispose();
            _factory?.Dispose();
            for (var i = _toDispose.Count - 1; i >= 0; i--)
                _toDispose[i].Dispose();
            NpgsqlConnection.ClearAllPools();
            if (_created)
            {
                await using var server = new NpgsqlConnection(ServerConnectionString);
                await server.OpenAsync();
                using var delete = new DeleteDatabaseCommand(server);
                await delete.DeleteAsync(_name);
            }
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The client's end of the transport: /connect opens a session (its SID cookie), each
        /// marshalled call is posted to /call, and an error reply carries the server's exception.
        /// </summary>
        private sealed class HttpCallService : ICallService, IDisposable
        {
            private readonly HttpClient _client;
            private readonly string _url;

            private HttpCallService(string url)
            {
                _url = url;
                _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true });
            }

            public static async Task<(HttpCallService, IGetService)> ConnectAsync(string url)
            {
                var service = new HttpCallService(url);
                (await service._client.PostAsync(url + "/connect", new ByteArrayContent(Array.Empty<byte>()))).EnsureSuccessStatusCode();
                return (service, new MarshallingFactory().GetMarshaller(service));
            }

            public async Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
            {
                using var response = await _client.PostAsync(_url + "/call", new ByteArrayContent(data.GetBytes())).ConfigureAwait(continueOnCapturedContext);
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext);
                if (response.StatusCode == HttpStatusCode.OK)
                    return body;
                using var stream = new MemoryStream(body);
                throw ProtoExceptionInfo.Deserialize(TransportSerializer.Deserialize<ProtoExceptionInfo>(stream));
            }

            public void Dispose() => _client.Dispose();
        }

        private async Task<IGetService> ConnectAsync()
        {
            var (service, marshaller) = await HttpCallService.ConnectAsync(_url);
            _toDispose.Add(service);
            return marshaller;
        }

        private async Task<IServerAdminAsyncApi> LoginAdministratorAsync()
        {
            var client = await ConnectAsync();
            await client.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            return client.Get<IServerAdminAsyncApi>();
        }

        private static async Task<DatabaseState> WaitStartedAsync(IServerAdminAsyncApi admin, string name)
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

        /// <summary>
        /// The administrator attaches a PostgreSQL database as PostgresMigration (063) leaves a new
        /// one: the server takes it over (its schema renamed for this server version and its id
        /// recorded) and starts it. This one holds no configuration yet, so loading it fails, and
        /// the server must say so rather than leave it updating for good.
        /// </summary>
        [Fact]
        public async Task An_attached_database_is_updated_for_this_server_and_launched()
        {
            var admin = await LoginAdministratorAsync();
            Directory.CreateDirectory(ArchiveFolder);

            await admin.AddDatabase3Async(new AddDatabaseRequest(_name,
                new PostgresConnectionParam(ConnectionStringOf(_name), Path.Combine(_folder, "Index")),
                new[] { new FileArchiveRecord(ArchiveFolder) }));

            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, _name));
            var info = (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == _name);
            await using var connection = new NpgsqlConnection(ConnectionStringOf(_name));
            await connection.OpenAsync();
            var schema = new LoadSchema(connection).Load();
            Assert.Equal("dbp" + ServerAssemblyFileVersion.Current, schema);
            await new SetSchemaCommand(connection).ExecuteAsync(schema);
            using var idReader = new Welletec.Pilot.PostgresConnector.DatabaseIdSelector(connection);
            Assert.Equal(info.Id, await idReader.GetIdAsync());
        }

        private static async Task<int> CreateOrgUnitAsync(IServerAdminAsyncApi admin, string database, int parent, string title, OrgUnitKind kind)
        {
            // The admin API names the parent of a new unit in Updated.
            var result = await admin.ChangeOrganisationUnitAsync(database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = parent },
                Created = new DOrganisationUnit { Title = title, Kind = kind }
            });
            return result.CreatedId.Value;
        }

        /// <summary>
        /// The administrator creates a database through the admin API and a person in it; that
        /// person logs in, opens the database, creates an object by a changeset and loads it back.
        /// </summary>
        [Fact]
        public async Task A_person_created_by_the_administrator_logs_in_creates_an_object_and_loads_it_back()
        {
            var admin = await LoginAdministratorAsync();
            const string database = "jobs";
            await admin.CreateDatabase2Async(database, Path.Combine(_folder, "Databases"), new FileArchiveRecord(ArchiveFolder));
            await WaitStartedAsync(admin, database);
            var started = (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == database);
            Assert.True(started.State == DatabaseState.Launched, started.StateReason + " | " + started.InitializingError);
            var person = await admin.CreatePersonAsync(database, new DPerson { Login = "ivanov", DisplayName = "Ivanov", IsAdmin = true }, "person-pass-1".EncryptAes());
            var department = await CreateOrgUnitAsync(admin, database, DOrganisationUnit.ROOT_ID, "Design", OrgUnitKind.Department);
            var position = await CreateOrgUnitAsync(admin, database, department, "Engineer", OrgUnitKind.Position);
            await admin.SetPeopleOnPositionAsync(database, new DPersonOnPositionData { PositionId = position, Person = person.Id });

            var client = await ConnectAsync();
            await client.Get<IAuthenticationAsyncApi>().LoginWithIdentityAsync(database, "ivanov", "person-pass-1".EncryptAes(), null);
            var server = client.Get<IServerAsyncApi>();
            var info = await server.OpenDatabaseAsync();
            Assert.Equal(person.Id, info.Person.Id);

            var metadata = await server.GetMetadataAsync(0);
            var root = (await server.GetObjectsAsync(new[] { DObject.RootId })).Single();
            var folderType = metadata.Types.Single(t => t.Name == "Project_folder");
            var created = new DObject { Id = Guid.NewGuid(), TypeId = folderType.Id, ParentId = DObject.RootId, CreatorId = person.Id, Created = DateTime.UtcNow };
            created.Attributes["$Title"] = "Project A";
            created.Context.AddRange(root.Context.Append(root.Id));
            var changeset = new DChangesetData { Identity = Guid.NewGuid(), CreatorId = person.Id };
            changeset.Changes.Add(new DChange(null, created));
            // The parent lists the new child in the same changeset.
            var newRoot = root.Clone();
            newRoot.Children.Add(new DChild { ObjectId = created.Id, TypeId = created.TypeId });
            changeset.Changes.Add(new DChange(root, newRoot));
            await server.ChangeAsync(changeset);

            var loaded = (await server.GetObjectsAsync(new[] { created.Id })).Single();
            Assert.Equal(ComparisonChanges.None, Welletec.Pilot.Core.Comparer.Compare(created, loaded, ignoreLastChange: true));
            Assert.Equal("Project A", loaded.Attributes["$Title"].StrValue);
        }

        [Fact]
        public async Task An_administrator_login_with_a_wrong_password_is_refused_and_leaves_the_session_without_admin_rights()
        {
            var client = await ConnectAsync();
            var auth = client.Get<IAuthenticationAsyncApi>();

            await Assert.ThrowsAsync<PilotSecurityAccessDeniedException>(() => auth.LoginServerAdministratorAsync(AdminLogin, "wrong-pass".EncryptAes()));

            await Assert.ThrowsAnyAsync<PilotServerException>(() => client.Get<IServerAdminAsyncApi>().GetDatabaseInfoListAsync());
            await auth.LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            Assert.NotNull(await client.Get<IServerAdminAsyncApi>().GetDatabaseInfoListAsync());
        }

        [Fact]
        public async Task The_admin_api_refuses_a_caller_that_has_not_logged_in_as_an_administrator()
        {
            var client = await ConnectAsync();
            var admin = client.Get<IServerAdminAsyncApi>();

            await Assert.ThrowsAnyAsync<PilotServerException>(() => admin.CreateFolderAsync(Path.Combine(_folder, "made-by-a-stranger")));

            Assert.False(Directory.Exists(Path.Combine(_folder, "made-by-a-stranger")));
        }

        [Fact]
        public async Task The_server_api_refuses_a_session_that_has_not_logged_in_to_a_database()
        {
            var client = await ConnectAsync();

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => client.Get<IServerAsyncApi>().OpenDatabaseAsync());
        }
    }
}
