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
using Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ExternalTask;
using Welletec.Pilot.BimUtils.SettingsData;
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
    /// to clients through the server. The file processing itself (ServerStorage, BimProcess) waits
    /// for the parsers (see README).
    /// </summary>
    public sealed class BimWorkerTests : IAsyncLifetime
    {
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

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pilot_test_" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        private PilotServiceFactory _factory;
        private HttpPilotServer _server;
        private string _url;
        private int _workerId;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            var settings = Path.Combine(_folder, "settings.xml");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(settings, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Configuration xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Version>10</Version>
  <ServerParamaters HttPort=""{port}"" HttpsPort=""0"" />
  <DatabasesDefaultFolder>{_folder}</DatabasesDefaultFolder>
  <Databases />
  <Administrators />
</Configuration>
");
            using (var commands = new DaemonCommandsController("Daemon", new CommandSender()))
            {
                commands.RegisterCommands();
                Assert.True(commands.InvokeCommand(new[] { "-a", settings, AdminLogin, AdminPassword }));
            }
            var configuration = new ServerConfiguration(settings).DatabasesConfiguration;
            var updater = new DaemonServerUpdater();
            _toDispose.Add(updater);
            var pipeAdminServer = new ServicePipeServer("pilot_test_" + Guid.NewGuid().ToString("N"));
            _toDispose.Add(pipeAdminServer);
            _factory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, configuration, null,
                new ReservationSettingsDb(Path.Combine(_folder, "reservationSettings.xml")), new LinuxFileSystemProvider(), new RedisConnectionListenerWrapper());
            _server = _factory.CreateHttpServer();
            _server.Start(new[] { $"http://127.0.0.1:{port}" });
            _url = $"http://127.0.0.1:{port}";

            // The administrator makes the database (SQLite, as the admin API does) and the person
            // the BIM server signs in as.
            var client = new HttpPilotClient(_url);
            _toDispose.Add(client);
            await client.ConnectAsync();
            await client.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            var admin = client.Get<IServerAdminAsyncApi>();
            var archive = Path.Combine(_folder, "FileArchive");
            Directory.CreateDirectory(archive);
            await admin.CreateDatabase2Async(Database, Path.Combine(_folder, "Databases"), new FileArchiveRecord(archive));
            for (var i = 0; i < 200 && (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == Database).State != DatabaseState.Launched; i++)
                await Task.Delay(100);
            var person = await admin.CreatePersonAsync(Database, new DPerson { Login = WorkerLogin, DisplayName = "BIM server", IsAdmin = true }, WorkerPassword.EncryptAes());
            _workerId = person.Id;
            var department = (await admin.ChangeOrganisationUnitAsync(Database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = DOrganisationUnit.ROOT_ID },
                Created = new DOrganisationUnit { Title = "BIM", Kind = OrgUnitKind.Department }
            })).CreatedId.Value;
            var position = (await admin.ChangeOrganisationUnitAsync(Database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = department },
                Created = new DOrganisationUnit { Title = "Server", Kind = OrgUnitKind.Position }
            })).CreatedId.Value;
            await admin.SetPeopleOnPositionAsync(Database, new DPersonOnPositionData { PositionId = position, Person = person.Id });
            var viewer = await admin.CreatePersonAsync(Database, new DPerson { Login = ViewerLogin, DisplayName = "Engineer" }, WorkerPassword.EncryptAes());
            var viewerPosition = (await admin.ChangeOrganisationUnitAsync(Database, new DOrganisationUnitChangesetData
            {
                Updated = new DOrganisationUnit { Id = department },
                Created = new DOrganisationUnit { Title = "Engineer", Kind = OrgUnitKind.Position }
            })).CreatedId.Value;
            await admin.SetPeopleOnPositionAsync(Database, new DPersonOnPositionData { PositionId = viewerPosition, Person = viewer.Id });
        }

        public Task DisposeAsync()
        {
            _server?.Dispose();
            _factory?.Dispose();
            for (var i = _toDispose.Count - 1; i >= 0; i--)
                _toDispose[i].Dispose();
            NpgsqlConnection.ClearAllPools();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
            return Task.CompletedTask;
        }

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
            var credentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", WorkerLogin, password.ConvertToSecureString());
            var session = new RemoteSource(new HttpPilotClient(credentials.GetConnectionString(), credentials.GetConnectionProxy()), credentials, listener);
            _toDispose.Add(session);
            return session;
        }

        /// <summary>
        /// A client of the BIM server's commands, as the viewer's GetServerCommandProxy is one: the
        /// transport's call proxy, its calls sent as server commands and answered on the client's
        /// callback.
        /// </summary>
        private sealed class CommandClient : ICallService, IServerCallback
        {
            private readonly ClientApi _api;
            private readonly string _commandName;
            private readonly ConcurrentDictionary<Guid, TaskCompletionSource<(byte[], ServerCommandResult)>> _calls = new();
            public readonly TaskCompletionSource<string> Notified = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public CommandClient(ClientApi api, string commandName)
            {
                _api = api;
                _commandName = commandName;
            }

            public async Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
            {
                var requestId = Guid.NewGuid();
                var call = _calls[requestId] = new TaskCompletionSource<(byte[], ServerCommandResult)>(TaskCreationOptions.RunContinuationsAsynchronously);
                _api.InvokeCommand(_commandName, requestId, data.GetBytes());
                var (result, code) = await call.Task.WaitAsync(TimeSpan.FromSeconds(30));
                if (code != ServerCommandResult.Success)
                    throw ProtoExceptionInfo.Deserialize(TransportSerializer.Deserialize<ProtoExceptionInfo>(new MemoryStream(result)));
                return result;
            }

            public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
            {
                if (_calls.TryRemove(requestId, out var call))
                    call.TrySetResult((data, result));
            }

            public void NotifyCustomNotification(string name, byte[] data) => Notified.TrySetResult(name);
            public void NotifyChangeset(DChangeset changeset) { }
            public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset) { }
            public void NotifyPersonChangeset(PersonChangeset changeset) { }
            public void NotifyDMetadataChangeset(DMetadataChangeset changeset) { }
            public void NotifySearchResult(DSearchResult searchResult) { }
            public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult) { }
            public void NotifyDNotificationChangeset(DNotificationChangeset changeset) { }
            public void NotifyChangeAsyncCompleted(DChangeset changeset) { }
            public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception) { }
            public void NotifyAccessChangeset(Guid objectId) { }
            public void NotifySettingsChangeset(string settingKey) { }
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

            var refusal = Assert.ThrowsAny<ServerLicenseException>(() => worker.StartUpConnect());
            Assert.Contains("type 91", refusal.Message);
            Assert.False(worker.IsConnected);
            Assert.Null(listener.Connected);
        }

        /// <summary>
        /// The worker's command service (RemoteCommandsApi with ServerCommandMarshaller) on a
        /// session of the server: its operations journal (ServerOperationsManager on the local
        /// journal, the one used without RabbitMQ), registered as ServerCommandsService registers it,
        /// answers a client's GetOperation sent through the server as the command
        /// "IBimOperationsManager_Pilot-BIM-Server": a file the worker could not parse comes back
        /// with its error. The session here signs in as a client does, since this server holds no
        /// BIM server licence.
        /// </summary>
        [Fact]
        public async Task The_workers_operations_journal_answers_clients_through_the_server()
        {
            var credentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", WorkerLogin, WorkerPassword.ConvertToSecureString());
            var session = new HttpPilotClient(credentials.GetConnectionString(), CallServiceDecorator.Undecorated, credentials.GetConnectionProxy(), true);
            var server = new ClientApi(session, credentials, null, 0, null);
            _toDispose.Add(server);
            server.Connect();
            server.OpenDatabase();
            var commandsApi = new RemoteCommandsApi(session.Get<IServerCommandApi>(), BimConverters.Core.Constants.BimServerName);
            session.RegisterCallback(commandsApi);

            using var journal = new ServerOperationDatabase(Path.Combine(_folder, "pbimjournal.dbp"), server, null);
            var operations = new ServerOperationsManager(journal, CallUtility.CreateCallProxy<IBimOperationsCallback>(data => server.SendCustomNotification(nameof(IBimOperationsCallback), data)));
            commandsApi.RegisterCommandHandler<IBimOperationsManager>(new BimServerManager(operations, null, null, null, null));

            var viewerCredentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", ViewerLogin, WorkerPassword.ConvertToSecureString());
            var viewer = new ClientApi(new HttpPilotClient(viewerCredentials.GetConnectionString(), CallServiceDecorator.Undecorated, viewerCredentials.GetConnectionProxy(), true), viewerCredentials, null, 0, null);
            _toDispose.Add(viewer);
            var commands = new CommandClient(viewer, "IBimOperationsManager_" + BimConverters.Core.Constants.BimServerName);
            viewer.RegisterServerCallback(commands);
            viewer.Connect();
            viewer.OpenDatabase();
            viewer.SubscribeCustomNotification(nameof(IBimOperationsCallback));

            var operationId = Guid.NewGuid();
            var fileId = Guid.NewGuid();
            operations.CreateOperation(operationId, _workerId, "model.ifc", fileId, ProcessType.Create)
                .SetErrorStatus(new NotSupportedException("Can not parse model.ifc"));
            Assert.Equal(nameof(IBimOperationsCallback), await commands.Notified.Task.WaitAsync(TimeSpan.FromSeconds(30)));

            var manager = MarshallerProxy<IBimOperationsManager>.Create(commands);
            var operation = await manager.GetOperation(operationId);
            Assert.Equal(ServerOperationStatus.Error, operation.Status);
            Assert.Equal("Can not parse model.ifc", operation.Error);
            Assert.Equal(fileId, operation.IfcObjectId);
            Assert.Equal(ServerOperationKind.CreateBimModel, operation.Kind);
            Assert.NotEqual(default, operation.DateFinished);
        }

        /// <summary>
        /// A task the server hands over (through RabbitMQ or the pretender) reaches the worker's
        /// ExternalTasksListenersContainer, built on its processing context (journal, queues) as
        /// ServerStorage builds it on a session of the server: a file task of a kind the worker does
        /// not know ends its operation with the error, a task of a queue it does not serve is
        /// dropped and its operation stays queued. The session signs in as a client does, since this
        /// server holds no BIM server licence.
        /// </summary>
        [Fact]
        public async Task A_task_of_an_unknown_kind_ends_its_operation_with_the_error_and_one_of_an_unknown_queue_is_dropped()
        {
            var credentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", WorkerLogin, WorkerPassword.ConvertToSecureString());
            var server = new ClientApi(new HttpPilotClient(credentials.GetConnectionString(), CallServiceDecorator.Undecorated, credentials.GetConnectionProxy(), true), credentials, null, 0, null);
            _toDispose.Add(server);
            server.Connect();
            var dbInfo = server.OpenDatabase();
            var logger = log4net.LogManager.GetLogger(typeof(BimWorkerTests));
            var fileStorage = new FileStorageProvider(Path.Combine(_folder, "worker"), new FileLoader(server));
            var dataSource = new DataSource(server, dbInfo, new ChangesetUploader(server, fileStorage, logger), fileStorage);
            var coordinationModels = new CoordinationModelService(dataSource, logger);
            var context = new ServerStorageProcessingContext(logger);
            _toDispose.Add(context);
            context.Initialize(dbInfo, new ServiceSettings(), dataSource, fileStorage, coordinationModels,
                CallUtility.CreateCallProxy<IBimOperationsCallback>(data => server.SendCustomNotification(nameof(IBimOperationsCallback), data)), server);
            var manager = new BimServerManager(context.OperationsManager, null, context.ProcessingQueue, context.CollisionDetectorQueue, context.BimModelCheckerQueue);
            var tasks = new ExternalTasksListenersContainer(null, null, context, manager, null, coordinationModels, manager);

            var unknownKind = Guid.NewGuid();
            context.OperationsManager.CreateOperation(unknownKind, _workerId, "model.ifc", Guid.NewGuid(), ProcessType.Create).ChangeStatus(ServerOperationStatus.Queued);
            await tasks.ProcessExternalTaskAsync(new DExternalTask
            {
                Id = unknownKind, Type = "pilot.bim.file.process", ObjectId = Guid.NewGuid(),
                TaskData = Common.ProtoSerializer.Serialize(new FileProcessInitTaskData((BimExternalTaskType)7))
            });
            var failed = await manager.GetOperation(unknownKind);
            Assert.Equal(ServerOperationStatus.Error, failed.Status);
            Assert.Equal(new ArgumentOutOfRangeException().Message, failed.Error);

            var unknownQueue = Guid.NewGuid();
            context.OperationsManager.CreateOperation(unknownQueue, _workerId, "model.ifc", Guid.NewGuid(), ProcessType.Create).ChangeStatus(ServerOperationStatus.Queued);
            await tasks.ProcessExternalTaskAsync(new DExternalTask
            {
                Id = unknownQueue, Type = "pilot.bim.unknown",
                TaskData = Common.ProtoSerializer.Serialize(new FileProcessInitTaskData((BimExternalTaskType)7))
            });
            var dropped = await manager.GetOperation(unknownQueue);
            Assert.Equal(ServerOperationStatus.Queued, dropped.Status);
            Assert.True(string.IsNullOrEmpty(dropped.Error));
        }

        [Fact]
        public void A_worker_with_a_wrong_password_is_refused_and_stays_offline()
        {
            var listener = new Listener();
            var worker = OpenWorkerSession("wrong-pass", listener);

            Assert.Throws<PilotSecurityAccessDeniedException>(() => worker.StartUpConnect());
            Assert.False(worker.IsConnected);
            Assert.Null(listener.Connected);
        }
    }
}
