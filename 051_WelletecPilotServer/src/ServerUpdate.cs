/*
 * Serves update packages to clients and reports whether the server is ready to be updated.
 * GetUpdatePackageSize and GetPackagePathOnServer first ask the license holder for client update
 * permission, while UploadUpdatePackageToClient only runs UpdateUtils.CheckAccess before reading
 * the file. A client can read a package in pieces by calling UploadUpdatePackageToClient with
 * increasing positions. Update availability is decided only by the states that the database
 * manager reports.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Updater.Interface;
using log4net;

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
        /// Set once in the constructor from the server's own version string and read only by the
        /// file-not-found log messages.
        /// </summary>
        private string _updatePath;

        public ServerUpdate(IServerUpdateCallback serverUpdateCallback,
            IServerUpdater serverUpdater,
            ILicenseConnectionPool licenseConnectionPool,
            IDatabaseManager databaseManager)
        {
            // GetServerVersion reads only UpdateUtils, so calling it before the fields below are
            // assigned is fine.
            _updatePath = UpdateUtils.GetUpdatePackage(GetServerVersion());
            _serverUpdateCallback = serverUpdateCallback;
            _serverUpdater = serverUpdater;
            _licenseConnectionPool = licenseConnectionPool;
            _databaseManager = databaseManager;
        }

        /// <summary>
        /// Returns at most count bytes starting at pos, fewer near the end of the file. For
        /// example, with a 100-byte file, pos 90 and count 32 give 10 bytes, and pos 120 gives an
        /// empty array.
        /// </summary>
        public byte[] UploadUpdatePackageToClient(long pos, int count, string updateFilePath)
        {
            // Runs outside the try, so exceptions it throws are not logged here.
            UpdateUtils.CheckAccess(updateFilePath);

            try
            {
                byte[] buffer;
                int readCount;

                if (pos < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(pos));
                }

                if (count < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(count));
                }

                using (var f = new FileStream(updateFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    f.Seek(pos, SeekOrigin.Begin);
                    // The result never exceeds count, so the cast to int cannot overflow, and Max
                    // keeps it at zero when pos is past the end.
                    var toRead = (int)Math.Min(count, Math.Max(0L, f.Length - pos));
                    buffer = new byte[toRead];
                    readCount = f.Read(buffer, 0, toRead);
                }

                // A single Read may return fewer bytes than asked for, so the buffer is trimmed to
                // the bytes actually read.
                if (readCount != buffer.Length)
                {
                    var bufferTmp = new byte[readCount];
                    Array.Copy(buffer, bufferTmp, readCount);
                    return bufferTmp;
                }

                return buffer;
            }
            catch (FileNotFoundException fnfe)
            {
                _logger.Error("File not found: " + _updatePath, fnfe);
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Returns 0 on any failure, including denied permission, so an empty file and an error
        /// look the same to the caller.
        /// </summary>
        public long GetUpdatePackageSize(string updateFilePath)
        {
            UpdateUtils.CheckAccess(updateFilePath);

            try
            {
                // Blocks on the async permission check. If it throws, the general catch below
                // returns 0.
                _licenseConnectionPool.LicenseHolder.CheckClientUpdatePermissionAsync().GetAwaiter().GetResult();
                using (var f = new FileStream(updateFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return f.Length;
                }
            }
            catch (FileNotFoundException fnfe)
            {
                _logger.Error("File not found: " + _updatePath, fnfe);
                return 0;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                return 0;
            }
        }

        public string GetServerVersion()
        {
            return UpdateUtils.Version.ToString();
        }

        /// <summary>
        /// Matches the file name case-insensitively: searchTag "Pilot" with environment "Test"
        /// matches "PilotTest.msi". If no file matches or permission is denied, the error callback
        /// is notified and null is returned.
        /// </summary>
        public string GetPackagePathOnServer(string searchTag, string environment)
        {
            try
            {
                _licenseConnectionPool.LicenseHolder.CheckClientUpdatePermissionAsync().GetAwaiter().GetResult();
                var files = Directory.GetFiles(UpdateUtils.GetUpdatePathForCurrentOs());
                var expectedFileName = $"{searchTag}{environment}.msi".ToLower(CultureInfo.InvariantCulture);
                // First returns the first match in directory order and throws when nothing
                // matches, which the catch below handles.
                return files.First(f => new FileInfo(f).Name.ToLower(CultureInfo.InvariantCulture).Equals(expectedFileName));
            }
            catch (Exception)
            {
                _serverUpdateCallback.NotifyDownloadFromServerError("No update file with tag: " + searchTag);
                return null;
            }
        }

        public bool CheckUpdateAvailability()
        {
            return CheckDatabasesStates();
        }

        /// <summary>
        /// Every database must be Launched, NodeBlocked or Stopped. With no databases the
        /// result is true.
        /// </summary>
        private bool CheckDatabasesStates()
        {
            var result = true;
            var databasesState = _databaseManager.GetDatabaseStates();

            // Stops at the first database in any state other than the allowed three.
            foreach (var state in databasesState)
            {
                if (state.Value != DatabaseState.Launched
                    && state.Value != DatabaseState.NodeBlocked
                    && state.Value != DatabaseState.Stopped)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
    }
}
