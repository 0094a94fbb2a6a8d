/*
 * Drives the self-update of this process. It compares the running version with the server's and
 * starts a download when the server is newer. When the download callback reports completion, it
 * moves the temporary file to its msi name and hands it to the update runner. It registers itself
 * as the download callback in its constructor, so the order is Update, then an asynchronous
 * download, then one ReceiveDownload callback on the download thread.
 */
using System;
using log4net;
using Welletec.Pilot.Common.Utils;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    class UpdateController : IDownloadUpdatePackCallback
    {
        private readonly IClientUpdateApi _clientUpdateApi;
        private readonly Version _currentVersion;
        private readonly IUpdateFilenameProvider _updateFilenameProvider;
        private readonly IClientUpdateRunner _clientUpdateRunner;
        private readonly IFileSystem _fileSystem;
        private readonly ILog _logger = LogManager.GetLogger(typeof(UpdateController));

        public UpdateController(IClientUpdateApi clientUpdateApi, Version currentVersion, IUpdateFilenameProvider updateFilenameProvider,
            IClientUpdateRunner clientUpdateRunner, IFileSystem fileSystem)
        {
            _clientUpdateApi = clientUpdateApi;
            _clientUpdateApi.RegisterUpdateDownloadCallback(this);
            _currentVersion = currentVersion;
            _updateFilenameProvider = updateFilenameProvider;
            _clientUpdateRunner = clientUpdateRunner;
            _fileSystem = fileSystem;
        }

        public ClientUpdateState Update()
        {
            var responseVersion = _clientUpdateApi.GetRecentVersion();
            return CheckVersion(responseVersion);
        }

        public void ReceiveDownload()
        {
            try
            {
                var tempFilename = _updateFilenameProvider.GetTempUpdateFileName();
                var updateFilename = _updateFilenameProvider.GetMsiUpdateFileName();
                // If the temporary file is missing, the msi name is passed on as it stands. An
                // existing msi is deleted first because File.Move fails when the target exists.
                if (_fileSystem.FileExists(tempFilename))
                {
                    if (_fileSystem.FileExists(updateFilename))
                    {
                        _fileSystem.DeleteFile(updateFilename);
                    }
                    _fileSystem.RenameFile(tempFilename, updateFilename);
                }
                _clientUpdateRunner.RunUpdate(updateFilename);
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot rename temp file: " + ex.Message);
                // The rethrow reaches ClientUpdateImpl's catch, which passes it back into
                // ReceiveDownload(Exception), where it is only logged.
                throw;
            }
        }

        public void ReceiveDownload(int percentage)
        {
            _logger.Info($"Downloading update package: {percentage}%");
        }

        public void ReceiveDownload(Exception e)
        {
            _logger.Info($"An error occurred while downloading the update package file: {e}");
        }

        private ClientUpdateState CheckVersion(Version serverVersion)
        {
            var compareResult = _currentVersion.CompareTo(serverVersion, false);
            if (compareResult == 0)
            {
                return ClientUpdateState.UpToDate;
            }

            if (compareResult < 0)
            {
                StartDownloadUpdate();
                return ClientUpdateState.NeedToUpdate;
            }

            return ClientUpdateState.ServerUpdateRequired;
        }

        private void StartDownloadUpdate()
        {
            // Both the msi and the temp file are removed first, so stale files from an earlier
            // attempt cannot be renamed or run.
            var destinationFilename = _updateFilenameProvider.GetMsiUpdateFileName();
            if (_fileSystem.FileExists(destinationFilename))
            {
                _fileSystem.DeleteFile(destinationFilename);
            }

            var tmpUpdateFilePathLocal = _updateFilenameProvider.GetTempUpdateFileName();
            if (_fileSystem.FileExists(tmpUpdateFilePathLocal))
            {
                _fileSystem.DeleteFile(tmpUpdateFilePathLocal);
            }

            var packagePrefix = _updateFilenameProvider.GetPackagePrefix();
            // The returned task is not awaited, so Update returns NeedToUpdate while the download
            // is still running.
            _clientUpdateApi.DownloadUpdate(tmpUpdateFilePathLocal, packagePrefix);
        }
    }
}
