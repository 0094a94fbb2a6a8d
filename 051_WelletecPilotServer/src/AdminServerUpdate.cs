/*
 * Handles administrative server updates: it receives an update package in chunks, remembers where
 * the package was stored, and later asks the updater service to install it for the current
 * process's platform. The stored path is the state shared by both calls. StartUpdateServer uses
 * whatever package the latest successful upload pointed to, or the current version's package set
 * at construction. Failures in either path are logged and reported through the callback instead of
 * being thrown to the caller.
 */
using System;
using log4net;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.Server
{
    internal class AdminServerUpdate : IAdminServerUpdateApi
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdminServerUpdate));

        private string _updatePath;
        private readonly IAdminServerUpdateCallback _serverAdminUpdateCallback;
        private readonly IServerUpdater _serverUpdater;

        public AdminServerUpdate(IAdminServerUpdateCallback serverUpdateCallback, IServerUpdater serverUpdater)
        {
            // Default path, so starting an update before any upload targets the package of the
            // running version.
            _updatePath = UpdateUtils.GetUpdatePackage(UpdateUtils.Version.ToString());
            _serverAdminUpdateCallback = serverUpdateCallback;
            _serverUpdater = serverUpdater;
        }

        public void UploadUpdatePackageToServer(string updateVersion, byte[] buffer, long pos)
        {
            var dir = UpdateUtils.GetUpdatePathForCurrentOs();
            try
            {
                FileUtils.CreateCleanDirectory(dir, pos);
                var updatePackage = UpdateUtils.GetUpdatePackage(updateVersion);
                // The check runs before the assignment, so a package that fails it leaves the
                // previous path in place.
                UpdateUtils.CheckAccess(updatePackage);
                _updatePath = updatePackage;
                FileUtils.PutFileChunkToServer(_updatePath, buffer, pos);
            }
            catch (Exception ex)
            {
                string error = $"Unable to save update package v.{updateVersion}: {ex.Message}";
                _logger.Error(error, ex);
                _serverAdminUpdateCallback.NotifyUploadToServerError(error);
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
                _logger.Error("Pilot Updater service is probably stopped or deleted", ex);
                _serverAdminUpdateCallback.NotifyUploadToServerError("1058");
            }
            catch (Exception ex)
            {
                string error = "Unable to perform server update: " + ex.Message;
                _logger.Error(error, ex);
                _serverAdminUpdateCallback.NotifyUploadToServerError(error);
            }
        }

        /// <summary>
        /// This reflects the process, not the OS: a 32-bit process on a 64-bit OS gives "x86".
        /// </summary>
        private string GetPlatform() => Environment.Is64BitProcess ? "x64" : "x86";
    }
}
