/*
 * Serves client update packages from the server. Clients ask for a package path by tag and
 * environment, query its size, then pull it in chunks by offset. Path and size lookups first run
 * the license holder's client-update permission check synchronously. Size and chunk reads run
 * UpdateUtils.CheckAccess on the path before opening the file. Whether an update is available
 * depends solely on every managed database being in an accepted state.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Distribution;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Updater.Interface;
using log4net;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;
using System.Globalization;

namespace Welletec.Pilot.Server
{
    public class ServerUpdate : IServerUpdateApi
    {

        private readonly ILog _logger = LogManager.GetLogger(typeof(ServerUpdate));
        private readonly IServerUpdateCallback _serverUpdateCallback;
        private readonly IServerUpdater _serverUpdater;
        private readonly ILicenseConnectionPool _licenseConnectionPool;
        private readonly IDatabaseManager _databaseManager;
        /// <summary>
        /// Set once from the server version in the constructor and used only in the file-not-found
        /// log messages.
        /// </summary>
        private string _updatePath;

        public ServerUpdate(IServerUpdateCallback serverUpdateCallback,
            IServerUpdater serverUpdater,
            ILicenseConnectionPool licenseConnectionPool,
            IDatabaseManager databaseManager)
        {
            // GetServerVersion reads only UpdateUtils, not the injected fields, so calling it
            // before the assignments below does not matter.
            _updatePath = UpdateUtils.GetUpdatePackage(GetServerVersion());
            _serverUpdateCallback = serverUpdateCallback;
            _serverUpdater = serverUpdater;
            _licenseConnectionPool = licenseConnectionPool;
            _databaseManager = databaseManager;
        }

        public byte[] UploadUpdatePackageToClient(long pos, int count, string updateFilePath)
        {
            // Runs outside the try, so an access failure reaches the caller without being logged
            // here.
            UpdateUtils.CheckAccess(updateFilePath);

            try
            {

                byte[] buff;
                int needToRead;
                using (FileStream fileStream = new FileStream(updateFilePath, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // A negative count throws here, and the general catch below logs and rethrows
                    // it.
                    if (count < 0)
                        throw new ArgumentOutOfRangeException(nameof(count));
                    fileStream.Seek(pos, SeekOrigin.Begin);
                    // Clamped so a position past the end yields an empty chunk. For a 1000-byte
                    // file, pos 900 with count 256 gives remaining 100 and a 100-byte buffer,
                    // while pos 1200 gives 0.
                    long remaining = Math.Max(0L, fileStream.Length - pos);
                    int toRead = (int)Math.Min((long)count, remaining);
                    buff = new byte[toRead];
                    needToRead = fileStream.Read(buff, 0, toRead);
                }

                // Read may return fewer bytes than requested, so the buffer is trimmed to the
                // count actually read rather than sending trailing zeros.
                if (needToRead != buff.Length)
                {
                    byte[] returnBuff = new byte[needToRead];
                    Array.Copy(buff, returnBuff, needToRead);
                    return returnBuff;
                }
                return buff;
            }
            catch (FileNotFoundException ex)
            {
                _logger.Error("File not found: " + _updatePath, ex);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        public long GetUpdatePackageSize(string updateFilePath)
        {
            UpdateUtils.CheckAccess(updateFilePath);

            try
            {
                // Blocks on the async permission check; if it throws, the general catch turns the
                // failure into a size of 0.
                _licenseConnectionPool.LicenseHolder.CheckClientUpdatePermissionAsync().GetAwaiter().GetResult();
                using (FileStream fileStream = new FileStream(updateFilePath, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    return fileStream.Length;
                }
            }
            catch (FileNotFoundException ex)
            {
                _logger.Error("File not found: " + _updatePath, ex);
                // A missing file, like any other error, is reported as size 0 instead of an
                // exception.
                return 0;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return 0;
            }
        }

        public string GetServerVersion()
        {
            return UpdateUtils.Version.ToString();
        }

        public string GetPackagePathOnServer(string searchTag, string environment)
        {
            try
            {
                _licenseConnectionPool.LicenseHolder.CheckClientUpdatePermissionAsync().GetAwaiter().GetResult();
                var updateFiles = Directory.GetFiles(UpdateUtils.GetUpdatePathForCurrentOs());
                // Matching is case-insensitive through invariant lowercasing: tag "Client" and
                // environment "Prod" become "clientprod.msi", which matches a file named
                // ClientProd.MSI.
                var expectedFileName = (searchTag + environment + ".msi").ToLower(CultureInfo.InvariantCulture);

                // First throws when no file matches, which the catch turns into an error callback
                // and a null result. A failed permission check takes the same path.
                return updateFiles.First(f => new FileInfo(f).Name.ToLower(CultureInfo.InvariantCulture)
                .Equals(expectedFileName));
            }
            catch (Exception)
            {
                _serverUpdateCallback.NotifyDownloadFromServerError($"No update file with tag: {searchTag}");
                return null;
            }
        }

        public bool CheckUpdateAvailability()
        {
            return CheckDatabasesStates();
        }

        private bool CheckDatabasesStates()
        {
            foreach(var kvp in _databaseManager.GetDatabaseStates())
            {
                // Any state other than these three makes updates unavailable; an empty state
                // collection yields true.
                if (kvp.Value != DatabaseState.Online && kvp.Value != DatabaseState.ReadOnly && kvp.Value != DatabaseState.Scripting)
                    return false;
            }
            return true;
        }
    }
}
