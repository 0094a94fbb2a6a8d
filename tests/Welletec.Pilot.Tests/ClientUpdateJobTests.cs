/*
 * Runs a real server over HTTP on a free loopback port, with an administrator registered through
 * the daemon's command line, and drives the update path end to end. InitializeAsync writes a
 * minimal configuration and adds the administrator. It then builds the service factory with the
 * daemon's updater and a pipe admin server, and starts the HTTP server. DisposeAsync tears these
 * down in reverse order and deletes the test folder and the shared update folder. Each test logs
 * in as administrator, uploads a zipped package, gets the installer unpacked into the update
 * folder and reads it as a client would. The class belongs to the updater pipe collection, so
 * xUnit never runs it in parallel with other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ionic.Zip;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.Updater.Interface;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The client's update job: the administrator uploads an update package to the server (started
    /// as the daemon starts it) through the admin update API, the updater service (the UpdaterPipe
    /// collection's) unpacks it in the server's update folder when 045's connection hands it over
    /// the pipe, and the client's update manager (045 ClientUpdateManager, built as its update panel
    /// builds it) downloads its installer in chunks through HttpPilotUpdateClient.
    /// </summary>
    [Collection(UpdaterPipe.Name)]
    public sealed class ClientUpdateJobTests : IAsyncLifetime
    {
        private const string AdminLogin = "admin";
        private const string AdminPassword = "admin-pass-1";

        /// <summary>
        /// Each test instance gets its own folder for the settings file, the databases and the
        /// local downloads.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pilot_update_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These are disposed last-added first, after the server and factory are gone.
        /// </summary>
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        private PilotServiceFactory _factory;
        private HttpPilotServer _server;
        private string _url;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            var settings = Path.Combine(_folder, "settings.xml");
            // Binding to port 0 lets the system pick a free port. The port is read and released so
            // the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The configuration lists no databases and no administrators. The HTTPS port is 0, and
            // the databases folder is the test folder.
            File.WriteAllText(settings, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Configuration>
  <Version>10</Version>
  <ServerParamaters HttPort=""{port}"" HttpsPort=""0"" />
  <DatabasesDefaultFolder>{_folder}</DatabasesDefaultFolder>
  <Databases />
  <Administrators />
</Configuration>
");
            // The daemon's "-a" command and the start of Daemon/Program.cs, as in ServerJobsTests.
            using (var commands = new DaemonCommandsController("Daemon", new CommandSender()))
            {
                commands.RegisterCommands();
                // The "-a" command must run after RegisterCommands and before the configuration is
                // read below, so that the administrator it writes into the settings file can log
                // in later.
                Assert.True(commands.InvokeCommand(new[] { "-a", settings, AdminLogin, AdminPassword }));
            }
            var configuration = new ServerConfiguration(settings).DatabasesConfiguration;
            var updater = new DaemonServerUpdater();
            _toDispose.Add(updater);
            var pipeAdminServer = new ServicePipeServer("pilot_test_" + Guid.NewGuid().ToString("N"));
            _toDispose.Add(pipeAdminServer);
            // The updater and the pipe server are passed in but disposed separately, after the
            // factory.
            _factory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, configuration, null,
                new ReservationSettingsDb(Path.Combine(_folder, "reservationSettings.xml")),
                new LinuxFileSystemProvider(), new RedisConnectionListenerWrapper());
            _server = _factory.CreateHttpServer();
            _url = $"http://127.0.0.1:{port}";
            _server.Start(new[] { _url });
        }

        public Task DisposeAsync()
        {
            _server?.Dispose();
            _factory?.Dispose();
            // Admin clients added by the tests go first, then the pipe server, then the updater.
            for (var i = _toDispose.Count - 1; i >= 0; i--)
                _toDispose[i].Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
            // IO errors are ignored during cleanup. The update folder is shared by every test, so
            // it is removed after each one to leave no package behind.
            try { Directory.Delete(UpdateUtils.GetUpdatePathForCurrentOs(), true); } catch (IOException) { }
            return Task.CompletedTask;
        }

        // What 038's ClientApp (a WPF application) gives the update manager.
        private sealed class ClientApp : IUpdatableApp
        {
            public ClientApp(string localUpdatePath) => LocalUpdatePath = localUpdatePath;
            private string LocalUpdatePath { get; }
            /// <summary>
            /// Tag and platform together name the installer to fetch: the tag, then "x64", then
            /// ".msi", matching the zip entries below.
            /// </summary>
            public string GetTag() => "Pilot-ICE_";
            public string GetApplicationPath() => "/opt/pilot/Pilot-ICE";
            public string GetPlatform() => "x64";
            public string GetProductName() => "Pilot-ICE";
            public string GetLocalUpdatePath() => LocalUpdatePath;
        }

        [Fact]
        public async Task The_client_downloads_in_chunks_the_installer_of_the_package_the_administrator_uploaded()
        {
            // A 1300 KiB installer filled from a fixed seed, large enough to need several download
            // chunks. The second, tiny installer in the zip shows that only the entry matching the
            // tag is unpacked.
            var installer = new byte[1300 * 1024];
            new Random(19).NextBytes(installer);
            var package = new MemoryStream();
            using (var zip = new ZipFile())
            {
                zip.AddEntry("source/Pilot-ICE_x64.msi", installer);
                zip.AddEntry("source/Pilot-Server_x64.msi", new byte[] { 1, 2, 3 });
                zip.Save(package);
            }

            // The administrator uploads the package in chunks, as the admin tools do.
            var admin = new HttpPilotClient(_url);
            _toDispose.Add(admin);
            await admin.ConnectAsync();
            await admin.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            var adminUpdate = admin.Get<IAdminServerUpdateApi>();
            var bytes = package.ToArray();
            // Each call sends the slice starting at pos, the last one shorter, and passes pos as
            // the offset. The file on the server must equal the whole package.
            var chunk = new DefaultChunkSizeStrategy().GetUploadChunkSize();
            for (var pos = 0; pos < bytes.Length; pos += chunk)
                adminUpdate.UploadUpdatePackageToServer("25.2.0.0", bytes.Skip(pos).Take(chunk).ToArray(), pos);
            var serverPackage = UpdateUtils.GetUpdatePackage("25.2.0.0");
            Assert.Equal(bytes, File.ReadAllBytes(serverPackage));

            // The updater service unpacks it beside itself, in the folder the server offers updates from.
            using (var connection = new PilotUpdaterConnection())
            {
                // UnzipPackage goes over the updater pipe. It returns the path of the entry
                // matching the tag and platform, inside the update folder for this OS.
                Assert.Equal(Path.Combine(UpdateUtils.GetUpdatePathForCurrentOs(), "Pilot-ICE_x64.msi"),
                    connection.UnzipPackage(serverPackage, "Pilot-ICE_", "x64"));
            }

            // The client's update panel (045 ClientUpdatePanelViewModel.CheckClientIsUpToDate).
            var localUpdates = Path.Combine(_folder, "LocalUpdate");
            Directory.CreateDirectory(localUpdates);
            var app = new ClientApp(localUpdates);
            var states = new List<ClientUpdateStateEventArgs>();
            var updateListener = new ClientUpdateListener();
            updateListener.ClientUpdateStateChanged += (s, e) => states.Add(e);
            // The client connects through the database URL under /docs as a user, not as the
            // administrator.
            var connectionCreds = ConnectionCredentials.GetConnectionCredentials(new ConnectionParams { Server = _url + "/docs", UserName = "user" });
            // The manager is given client version 24.1, older than the server's version, so it
            // finds an update and downloads it.
            using (var manager = new ClientUpdateManager(connectionCreds.GetConnectionString(), connectionCreds.GetConnectionProxy(),
                       new DefaultChunkSizeStrategy(), new Version(24, 1), updateListener, app))
            {
                var serverVersion = manager.GetServerVersion();
                Assert.True(manager.CheckUpdateAvailability());
                // The download states are asserted only after this call and the manager's
                // disposal.
                manager.CheckIfClientIsUpToDate(serverVersion);
                Assert.Equal(UpdateUtils.Version, serverVersion);
            }

            // The sequence is one start, one progress state per chunk read, and a finish. The
            // start message carries the server version.
            Assert.Equal(new[] { ClientUpdateState.DownloadStarted, ClientUpdateState.DownloadInProgress, ClientUpdateState.DownloadInProgress,
                ClientUpdateState.DownloadInProgress, ClientUpdateState.DownloadFinished }, states.Select(e => e.State));
            Assert.Equal(UpdateUtils.Version.ToString(), states[0].Message);
            // The progress values fit reads reaching 512, 1024 and all 1300 KiB: 512/1300 is 39.4
            // and 1024/1300 is 78.8, cut to whole numbers.
            Assert.Equal(new[] { 39, 78, 100 }, states.Skip(1).Take(3).Select(e => e.Progress));
            // OnStartUpdate finds the downloaded installer in the app's local update path, and its
            // bytes must equal the original.
            var downloaded = new OnStartUpdate().GetUpdatePackage(app);
            Assert.Equal(Path.Combine(localUpdates, "Pilot-ICE_x64.msi"), downloaded);
            Assert.Equal(installer, File.ReadAllBytes(downloaded));
        }

        // The installer on the server is replaced by a shorter one once the client has read its size.
        private sealed class ShrinkingInstaller : LocalStorage.IChunkSizeStrategy
        {
            private readonly string _installer;
            public ShrinkingInstaller(string installer) => _installer = installer;
            public int GetUploadChunkSize() => 524288;
            /// <summary>
            /// The first call cuts the installer to 1000 bytes and later calls leave it alone. The
            /// server then runs out of data before the length the client expects.
            /// </summary>
            public int GetDownloadChunkSize()
            {
                if (new FileInfo(_installer).Length > 1000)
                    File.WriteAllBytes(_installer, new byte[1000]);
                return 524288;
            }
        }

        [Fact]
        public async Task A_download_the_server_stops_short_of_ends_in_a_download_error()
        {
            var package = new MemoryStream();
            using (var zip = new ZipFile())
            {
                // A 300 KiB installer of zeros, smaller than one 524288-byte chunk.
                zip.AddEntry("source/Pilot-ICE_x64.msi", new byte[300 * 1024]);
                zip.Save(package);
            }
            var admin = new HttpPilotClient(_url);
            _toDispose.Add(admin);
            await admin.ConnectAsync();
            await admin.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            // The package is small enough to upload as a single chunk at offset 0.
            admin.Get<IAdminServerUpdateApi>().UploadUpdatePackageToServer("25.2.0.0", package.ToArray(), 0);
            string installer;
            using (var connection = new PilotUpdaterConnection())
                installer = connection.UnzipPackage(UpdateUtils.GetUpdatePackage("25.2.0.0"), "Pilot-ICE_", "x64");

            var localUpdates = Path.Combine(_folder, "LocalUpdate");
            Directory.CreateDirectory(localUpdates);
            var states = new List<ClientUpdateStateEventArgs>();
            var updateListener = new ClientUpdateListener();
            updateListener.ClientUpdateStateChanged += (s, e) => states.Add(e);
            var connectionCreds = ConnectionCredentials.GetConnectionCredentials(new ConnectionParams { Server = _url + "/docs", UserName = "user" });
            using (var manager = new ClientUpdateManager(connectionCreds.GetConnectionString(), connectionCreds.GetConnectionProxy(),
                       new ShrinkingInstaller(installer), new Version(24, 1), updateListener, new ClientApp(localUpdates)))
            {
                // The check runs on another task, so a download that never ends fails the wait
                // after 30 seconds instead of hanging the test.
                var check = Task.Run(() => manager.CheckIfClientIsUpToDate(manager.GetServerVersion()));
                Assert.True(check.Wait(TimeSpan.FromSeconds(30)), "the download never ends");
            }

            // Only the last reported state is checked, and it must be the download error.
            Assert.Equal(ClientUpdateState.DownloadError, states.Last().State);
        }

        private sealed class DownloadErrors : IServerUpdateCallback
        {
            /// <summary>
            /// Collects the messages the update API reports for failed downloads. This test only
            /// passes it in.
            /// </summary>
            public readonly List<string> Messages = new List<string>();
            public void NotifyDownloadFromServerError(string messageError) => Messages.Add(messageError);
        }

        /// <summary>
        /// The server's update on Linux: when the administrator starts the update of the uploaded
        /// package, the daemon's updater (059 DaemonServerUpdater) runs the startUpdateProcess.sh
        /// shipped with it, which unpacks the package beside it, where the server's update api
        /// finds the installers for clients.
        /// </summary>
        [Fact]
        public async Task The_daemon_unpacks_the_uploaded_package_when_the_administrator_starts_the_update()
        {
            var installer = new byte[] { 4, 5, 6 };
            var package = new MemoryStream();
            using (var zip = new ZipFile())
            {
                zip.AddEntry("source/Pilot-ICE_x64.msi", installer);
                zip.Save(package);
            }
            var admin = new HttpPilotClient(_url);
            _toDispose.Add(admin);
            await admin.ConnectAsync();
            await admin.Get<IAuthenticationAsyncApi>().LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            var adminUpdate = admin.Get<IAdminServerUpdateApi>();
            adminUpdate.UploadUpdatePackageToServer("25.2.0.0", package.ToArray(), 0);
            // StartUpdateServer hands the work to the daemon's updater and returns before the
            // package is unpacked.
            adminUpdate.StartUpdateServer();

            var client = new HttpPilotUpdateClient(_url, null);
            _toDispose.Add(client);
            await client.ConnectAsync();
            var errors = new DownloadErrors();
            var updateApi = client.GetServerUpdateApi(errors);
            // The daemon does not wait for its script.
            string path = null;
            // Polls up to 100 times, 100 ms apart (about ten seconds), until the server reports
            // the unpacked installer's path.
            for (var i = 0; i < 100 && path == null; i++)
            {
                await Task.Delay(100);
                path = updateApi.GetPackagePathOnServer("Pilot-ICE_", "x64");
            }
            Assert.Equal(Path.Combine(UpdateUtils.GetUpdatePathForCurrentOs(), "Pilot-ICE_x64.msi"), path);
            // Asked with 0 and 100, the server returns the whole three-byte installer.
            Assert.Equal(installer, updateApi.UploadUpdatePackageToClient(0, 100, path));
        }
    }
}
