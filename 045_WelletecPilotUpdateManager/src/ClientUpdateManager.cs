/*
 * Runs one client update check and download. It compares the running version with the server's,
 * and when the server is newer it downloads the package into a temp file and renames it to the
 * installer name. Requests go out through IClientUpdateApi, and results come back through the
 * IClientUpdateManagerCallbacks methods, which turn them into IClientUpdateListener notifications.
 * The usual order is GetServerVersion, which stores AvailableVersion for later messages, then
 * optionally CheckUpdateAvailability, then CheckIfClientIsUpToDate, which may start the download.
 * File access goes through IFileSystem, which InjectFileSystem can replace.
 */
using System;
using System.Net;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.UpdateManager.Properties;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.UpdateManager
{
    public class ClientUpdateManager: IClientUpdateManager, IDisposable, IClientUpdateManagerCallbacks
    {
        private readonly IClientUpdateApi _clientUpdateApi;
        private readonly Version _currentVersion;
        private readonly IClientUpdateListener _listener;
        private readonly IUpdatableApp _updatableApp;
        private IFileSystem _fileSystem;

        /// <summary>
        /// This builds the HTTP-backed ClientUpdateImpl, so constructing the manager this way
        /// connects to the server immediately.
        /// </summary>
        public ClientUpdateManager(string connectionString, IWebProxy proxy, IChunkSizeStrategy chunkSizeStrategy, Version currentVersion, IClientUpdateListener clientUpdateListener, IUpdatableApp app)
            : this(new ClientUpdateImpl(connectionString, proxy, chunkSizeStrategy), currentVersion, clientUpdateListener,
                   app)
        {
            
        }

        public ClientUpdateManager(IClientUpdateApi clientUpdateApi, Version currentVersion, IClientUpdateListener clientUpdateListener, IUpdatableApp app)
        {
            _clientUpdateApi = clientUpdateApi;
            _currentVersion = currentVersion;
            _listener = clientUpdateListener;
            _updatableApp = app;
            // Registers this manager as the callback target, because the API object reports
            // download and version results only through it.
            _clientUpdateApi.SetClientUpdateManager(this);
            _fileSystem = new FileSystemImpl();
        }

        /// <summary>
        /// Set only by GetServerVersion. It stays null until then, and DownloadStarted then reports
        /// an empty version string.
        /// </summary>
        public Version AvailableVersion { get; private set; }

        public void InjectFileSystem(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// An installer already present in the update folder counts as a finished download, so
        /// nothing is fetched. Otherwise a temp file left by an earlier attempt is deleted before
        /// the new download writes a fresh one.
        /// </summary>
        public void StartDownloadUpdate()
        {
            if (_fileSystem.IsFileExists(GetExecutableUpdateFileName()))
            {
                _listener.DownloadUpdateFinished();
                return;
            }

            var tmpUpdateFilePathLocal = GetTempUpdateFileName();

            if (_fileSystem.IsFileExists(tmpUpdateFilePathLocal))
            {
                _fileSystem.DeleteFile(tmpUpdateFilePathLocal);
            }

            _clientUpdateApi.DownloadUpdate(tmpUpdateFilePathLocal, _updatableApp.GetTag());
        }

        private string GetTempUpdateFileName()
        {
            return _fileSystem.CombinePath(_updatableApp.GetLocalUpdatePath(), "update.tmp");
        }

        private string GetExecutableUpdateFileName()
        {
            // The installer name is the app tag followed by the platform, with an .msi extension.
            // OnStartUpdate.GetUpdatePackage looks for the same name, ignoring case.
            var exeName = $"{_updatableApp.GetTag()}{_updatableApp.GetPlatform()}.msi";
            return _fileSystem.CombinePath(_updatableApp.GetLocalUpdatePath(), exeName);
        }

        public bool CheckUpdateAvailability()
        {
            return _clientUpdateApi.CheckUpdateAvailability();
        }

        public Version GetServerVersion()
        {
            AvailableVersion = _clientUpdateApi.GetServerVersion();
            return AvailableVersion;
        }

        public void CheckIfClientIsUpToDate(Version serverVersion)
        {
            _clientUpdateApi.CheckRecentVersion(serverVersion);
        }

        /// <summary>
        /// Called once the download has completed and the temp file is closed. An older installer
        /// is removed first because RenameFile uses File.Move, which fails when the target exists.
        /// Any failure here is reported as a download error carrying the exception message.
        /// </summary>
        public void ReceiveDownload()
        {
            try
            {
                string tmpUpdateFilePathLocal = GetTempUpdateFileName();
                string exeUpdateFilePathLocal = GetExecutableUpdateFileName();

                if (_fileSystem.IsFileExists(exeUpdateFilePathLocal))
                {
                    _fileSystem.DeleteFile(exeUpdateFilePathLocal);
                }

                _fileSystem.RenameFile(tmpUpdateFilePathLocal, exeUpdateFilePathLocal);

                _listener.DownloadUpdateFinished();
            }
            catch (Exception exception)
            {
                _listener.DownloadUpdateError("Cannot rename temp file: " + exception.Message);
            }
        }

        public void ReceiveDownload(int percentage)
        {
            _listener.DownloadUpdateProgress(percentage);
        }

        /// <summary>
        /// Every download failure is shown with the same resource text, whatever the exception was.
        /// </summary>
        public void ReceiveDownload(Exception e)
        {
            _listener.DownloadUpdateError(Resources.DownloadUpdateServerError);
        }

        public void ReceiveRecentVersion(Version recentVersion)
        {
            int cmp = _currentVersion.CompareTo(recentVersion);
            if (cmp == 0)
            {
                _listener.ClientIsUpToDate();
                return;
            }

            if (cmp < 0)
            {
                StartDownloadUpdate();
                return;
            }
            _listener.ServerUpdateRequired();
        }

        public void ReceiveRecentVersion(Exception e)
        {
            _listener.ServerVersionFailed(e.Message);
        }

        /// <summary>
        /// The platform string doubles as the environment that the server uses to choose the
        /// package path.
        /// </summary>
        public string GetEnvironment()
        {
            return _updatableApp.GetPlatform();
        }

        /// <summary>
        /// Called when the server reports no update available. It is shown as a download error with
        /// its own resource text.
        /// </summary>
        public void UpdateUnavailable()
        {
            _listener.DownloadUpdateError(Resources.DatabaseUpdateError);
        }

        public void DownloadStarted()
        {
            // The version shown is the one stored by GetServerVersion, or an empty string if that
            // was never called.
            _listener.DownloadUpdateStarted(AvailableVersion != null ? AvailableVersion.ToString() : string.Empty);
        }

        public void Dispose()
        {
            _clientUpdateApi.Dispose();
        }
    }
}
