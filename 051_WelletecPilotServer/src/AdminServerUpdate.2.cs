/*
 * Receives an update package from an admin client in chunks, writes each chunk to a per-version
 * package file, and later passes the stored package path to the updater service to start a server
 * update. Upload and start share the _updatePath field, so StartUpdateServer uses the package from
 * the latest upload whose access check passed, or, before any upload, the path built for the
 * running version in the constructor. Failures in either step are logged and reported back through
 * the admin callback instead of being thrown.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.Server
{
    class AdminServerUpdate : IAdminServerUpdateApi
    {
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(AdminServerUpdate));
        private string _updatePath;
        private readonly IAdminServerUpdateCallback _serverAdminUpdateCallback;
        private readonly IServerUpdater _serverUpdater;


        public AdminServerUpdate(IAdminServerUpdateCallback serverUpdateCallback, IServerUpdater serverUpdater)
        {           
            _updatePath = UpdateUtils.GetUpdatePackage(UpdateUtils.Version.ToString());
            _serverAdminUpdateCallback = serverUpdateCallback;
            _serverUpdater = serverUpdater;
        }

        public void UploadUpdatePackageToServer(string updateVersion, byte[] buffer, long pos)
        {
            var updatePath = UpdateUtils.GetUpdatePathForCurrentOs();

            try
            {
                FileUtils.CreateCleanDirectory(updatePath, pos);

                var updatePackage = UpdateUtils.GetUpdatePackage(updateVersion);

                UpdateUtils.CheckAccess(updatePackage);
                // The stored path changes only after CheckAccess returns, so a failed check leaves
                // the previous package path in place for StartUpdateServer.
                this._updatePath = updatePackage;

                FileUtils.PutFileChunkToServer(this._updatePath, buffer, pos);
            }
            catch (Exception ex)
            {
                var message = "Unable to save update package v." + updateVersion + ": " + ex.Message;
                this._logger.Error(message, ex);
                this._serverAdminUpdateCallback.NotifyUploadToServerError(message);
            }
        }

        public void StartUpdateServer()
        {
            try
            {
                _serverUpdater.StartUpdateServer(_updatePath, "Pilot-Server_", GetPlatform());
            }
            catch (TimeoutException ex)
            {
                this._logger.Error("Pilot Updater service is probably stopped or deleted", ex);
                // A timeout gets its own log entry, and the callback receives the fixed code
                // "1058" rather than a message text.
                this._serverAdminUpdateCallback.NotifyUploadToServerError("1058");
            }
            catch (Exception e)
            {
                var message = "Unable to perform server update: " + e.Message;
                this._logger.Error(message, e);
                this._serverAdminUpdateCallback.NotifyUploadToServerError(message);
            }
        }

        /// <summary>
        /// Reports the bitness of the current process, not of the OS, so a 32-bit process on a
        /// 64-bit system yields "x86".
        /// </summary>
        private string GetPlatform()
        {
            return Environment.Is64BitProcess ? "x64" : "x86";
        }

    }
}
