/*
 * Runs a full server host in the test process and checks two things about the BIM worker: how its
 * session signs in, and how its model part storage writes nodes and reads them back.
 * InitializeAsync finds a free loopback port and writes a settings file that names it. It then
 * registers the administrator through the daemon command line and builds the service factory and
 * HTTP server. Over HTTP it creates a database, waits for it to launch, and puts a worker person
 * and a viewer person on positions in a new department. Tests open worker sessions through
 * OpenWorkerSession and watch a Listener for callbacks. DisposeAsync tears everything down in
 * reverse order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimServer.Process.Remote;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.Transport;
using Xunit;
using IConnectionListener = Welletec.Pilot.BimServer.Process.IConnectionListener;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The BIM server worker's connection to the server as the daemon builds it (set up as
    /// ServerJobsTests does): its session (012 RemoteSource, as ServerStorage.Start opens it) signs
    /// in under the BIM server's licence type, and its command service serves the operations journal
    /// to clients through the server. Its IFC parser is tested in BimIfcParserTests; a task reaches
    /// the file processing only on a server with BIM server licences.
    /// </summary>
    public sealed class BimWorkerTests : IAsyncLifetime
    {
        /// <summary>
        /// Read once for the test class: a non-empty PILOT_TEST_PG environment variable wins, and
        /// an unset or empty one falls back to the local default string.
        /// </summary>
        private static readonly string ServerConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        private const string AdminLogin = "admin";
        private const string AdminPassword = "admin-pass-1";
        private const string Database = "bim";
        private const string WorkerLogin = "bimserver";
        private const string WorkerPassword = "bim-pass-1";
        private const string ViewerLogin = "engineer";

        /// <summary>
        /// A new Guid per test instance, and xUnit makes a new instance for every test, so each
        /// test gets its own settings file, databases folder and file archive.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pilot_test_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Disposed last-added-first in DisposeAsync, so worker sessions registered by a test are
        /// disposed before the admin client, pipe server and updater registered during setup.
        /// </summary>
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        private PilotServiceFactory _factory;
        private HttpPilotServer _server;
        private string _url;
        private int _workerId;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            var settings = Path.Combine(_folder, "settings.xml");
            // Binding port 0 makes the operating system pick a free loopback port. The listener is
            // stopped at once so the server can bind that same port below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The settings name the chosen port for HTTP only (the HTTPS port is 0) and the temp
            // folder as the default databases folder. The Databases and Administrators lists start
            // empty.
            File.WriteAllText(settings, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Configuration xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Version>10</Version>
  <ServerParamaters HttPort=""{port}"" HttpsPort=""0"" />
  <DatabasesDefaultFolder>{_folder}</DatabasesDefaultFolder>
  <Databases />
  <Administrators />
</Configuration>
");
            // The administrator must be in the settings file before the factory reads it, so the
            // daemon command runs first. The test stops here if InvokeCommand returns false.
            using (var commands = new DaemonCommandsController("Daemon", new CommandSender()))
            {
                commands.RegisterCommands();
                Assert.True(commands.InvokeCommand(new[] { "-a", settings, AdminLogin, AdminPassword }));
            }
            // Read after the command ran, so the configuration holds whatever the command wrote to
            // the file.
            var configuration = new ServerConfiguration(settings).DatabasesConfiguration;
            var updater = new DaemonServerUpdater();
            _toDispose.Add(updater);
            var pipeAdminServer = new ServicePipeServer("pilot_test_" + Guid.NewGuid().ToString("N"));
            _toDispose.Add(pipeAdminServer);
            _factory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, configuration, null,
                new ReservationSettingsDb(Path.Combine(_folder, "reservationSettings.xml")), new LinuxFileSystemProvider(), new RedisConnectionListenerWrapper());
            _server = _factory.CreateHttpServer();
            _server.Start(new[] { $"http://127.0.0.1:{port}" });
            // The same address the server was started on, reused below for the admin client and
            // the worker sessions.
            _url = $"http://127.0.0.1:{port}";

            // The administrator makes the database (SQLite, as the admin API does) and the person
            // the BIM server signs in as.
            var client = new HttpPilotClient(_url);
            _toDispose.Add(client);
            await client.ConnectAsync();
            // The password goes over the wire encrypted by EncryptAes, the form the login calls
            // here take it in.
            await client.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            var admin = client.Get<IServerAdminAsyncApi>();
            var archive = Path.Combine(_folder, "FileArchive");
            Directory.CreateDirectory(archive);
            // The archive folder is created first, and the database files go into a Databases
            // subfolder of the test folder.
            await admin.CreateDatabase2Async(Database, Path.Combine(_folder, "Databases"), new FileArchiveRecord(archive));
            // The database launches asynchronously, so this polls the database list every 100 ms,
            // up to 200 times (about 20 seconds), until its state is Launched. Single throws if
            // the name is missing or appears twice. If the database never launches, the loop just
            // ends and the test does not fail at this point.
            for (var i = 0; i < 200 && (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == Database).State != DatabaseState.Launched; i++)
                await Task.Delay(100);
            // The worker person is made an administrator of the database (IsAdmin), and the
            // server-assigned id is kept in _workerId.
            var person = await admin.CreatePersonAsync(Database, new DPerson { Login = WorkerLogin, DisplayName = "BIM server", IsAdmin = true }, WorkerPassword.EncryptAes());
            _workerId = person.Id;
            // Sending the root unit as Updated with a Created unit adds the new department under
            // the root. CreatedId is nullable, so .Value throws if the server returns no id.
            var department = (await admin.ChangeOrganisationUnitAsync(Database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = DOrganisationUnit.ROOT_ID },
                Created = new DOrganisationUnit { Title = "BIM", Kind = OrgUnitKind.Department }
            })).CreatedId.Value;
            // Same pattern one level down: a Server position is created inside the department, and
            // the worker is placed on it next.
            var position = (await admin.ChangeOrganisationUnitAsync(Database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = department },
                Created = new DOrganisationUnit { Title = "Server", Kind = OrgUnitKind.Position }
            })).CreatedId.Value;
            await admin.SetPeopleOnPositionAsync(Database, new DPersonOnPositionData { PositionId = position, Person = person.Id });
            // The viewer is not an administrator. It gets its own Engineer position in the same
            // department.
            var viewer = await admin.CreatePersonAsync(Database, new DPerson { Login = ViewerLogin, DisplayName = "Engineer" }, WorkerPassword.EncryptAes());
            var viewerPosition = (await admin.ChangeOrganisationUnitAsync(Database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = department },
                Created = new DOrganisationUnit { Title = "Engineer", Kind = OrgUnitKind.Position }
            })).CreatedId.Value;
            await admin.SetPeopleOnPositionAsync(Database, new DPersonOnPositionData { PositionId = viewerPosition, Person = viewer.Id });
        }

        /// <summary>
        /// The server is disposed before the factory that created it. The registered items go after
        /// that, newest first.
        /// </summary>
        public Task DisposeAsync()
        {
            _server?.Dispose();
            _factory?.Dispose();
            for (var i = _toDispose.Count - 1; i >= 0; i--)
                _toDispose[i].Dispose();
            // Clears every Npgsql pool in the process, so idle pooled connections are closed at
            // the end of each test.
            NpgsqlConnection.ClearAllPools();
            // Best effort: an IOException, for example from a file still held open, is swallowed
            // so teardown itself never fails the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records the last database info passed to Connected and the last exception passed to
        /// Disconnected. Connected staying null after a refused sign-in shows the callback never
        /// ran.
        /// </summary>
        private sealed class Listener : IConnectionListener
        {
            public DDatabaseInfo Connected;
            public Exception Disconnected;
            void IConnectionListener.Connected(DDatabaseInfo dbInfo) => Connected = dbInfo;
            void IConnectionListener.Disconnected(Exception exception) => Disconnected = exception;
        }

        /// <summary>
        /// The worker's session as ServerStorage.Start opens it from the connection settings.
        /// </summary>
        private RemoteSource OpenWorkerSession(string password, Listener listener)
        {
            // The connection address is the server URL with the database name as its path, and the
            // password is passed on as a SecureString.
            var credentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", WorkerLogin, password.ConvertToSecureString());
            var session = new RemoteSource(new HttpPilotClient(credentials.GetConnectionString(), credentials.GetConnectionProxy()), credentials, listener);
            // Registered for disposal, so the session is closed in DisposeAsync even when the test
            // throws.
            _toDispose.Add(session);
            return session;
        }

        /// <summary>
        /// The worker signs in under the BIM server's licence type (Constants.LICENSE_CODE, 91);
        /// a server without BIM server licences refuses it, and the session stays offline.
        /// </summary>
        [Fact]
        public void The_worker_is_refused_by_a_server_without_bim_server_licences_and_stays_offline()
        {
            var listener = new Listener();
            var worker = OpenWorkerSession(WorkerPassword, listener);

            // ThrowsAny also accepts types derived from ServerLicenseException. The message must
            // name the licence type that was refused.
            var refusal = Assert.ThrowsAny<ServerLicenseException>(() => worker.StartUpConnect());
            Assert.Contains("type 91", refusal.Message);
            Assert.False(worker.IsConnected);
            Assert.Null(listener.Connected);
        }

        /// <summary>
        /// The model part database a parser fills through the worker's model part builder (its
        /// BimObjectStorage over 034's ModelPartDatabaseWriter, in the worker's local file storage):
        /// 034's reader finds the node at the builder's revision; the storage of a parse that failed
        /// (Canceled, as the file processors set it) keeps none.
        /// </summary>
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void A_model_part_database_the_worker_writes_is_read_back_and_a_failed_parse_keeps_nothing(bool failed, int nodes)
        {
            // A worker folder inside the test folder, so the only .bm file in it is the one this
            // builder writes.
            var folder = Directory.CreateDirectory(Path.Combine(_folder, "worker")).FullName;
            // The builder writes through a FileStorageProvider rooted at the worker folder, and
            // names the storage after the house.ifc file.
            var builder = new ModelPartBuilder(null, new FileChangeInfo { FileName = "house.ifc" }, null, new BimServer.Process.Data.FileStorageProvider(folder, new FileLoader(null)), true);
            // The revision is given in UTC, so it can be compared with the value read back after
            // ToUniversalTime.
            var revision = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
            var node = new IfcNode { Guid = Guid.NewGuid(), Name = "Wall", Type = "IfcWall" };
            // Canceled is set last, before the using block disposes the storage. The theory
            // expects a failed storage to keep 0 nodes and a successful one to keep the 1 node it
            // added.
            using (var storage = builder.CreateBimDatabaseFile(revision))
            {
                // The transaction is opened before AddObject, as the storage expects.
                storage.InitTransaction();
                storage.AddObject(node);
                storage.Canceled = failed;
            }

            // Single also asserts that exactly one .bm file exists, even after a failed parse.
            using var reader = new ModelPartDatabaseReader(Directory.GetFiles(folder, "*.bm").Single(), null);
            var read = reader.GetAllNodes().ToList();
            Assert.Equal(nodes, read.Count);
            if (nodes == 1)
            {
                Assert.Equal(node.Guid, read[0].Guid);
                Assert.Equal("Wall", read[0].Name);
                // The revision read back may come in another DateTimeKind, so it is converted to
                // UTC before the comparison.
                Assert.Equal(revision, read[0].Revision.ToUniversalTime());
            }
        }

        [Fact]
        public void A_worker_with_a_wrong_password_is_refused_and_stays_offline()
        {
            var listener = new Listener();
            var worker = OpenWorkerSession("wrong-pass", listener);

            // Throws requires exactly PilotSecurityAccessDeniedException, not a derived type. The
            // session must stay disconnected, with no Connected callback.
            Assert.Throws<PilotSecurityAccessDeniedException>(() => worker.StartUpConnect());
            Assert.False(worker.IsConnected);
            Assert.Null(listener.Connected);
        }
    }
}
