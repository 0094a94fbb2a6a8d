/*
 * Talks to the server's update API for ClientUpdateManager: it connects over HTTP when
 * constructed, asks for the server version and update availability, and downloads the update
 * package in chunks into a local temp file. The download and version-check results are not
 * returned; they go out through the IClientUpdateManagerCallbacks object. SetClientUpdateManager
 * must therefore be called before anything else, as ClientUpdateManager's constructor does. The
 * class also passes itself to GetServerUpdateApi as the server callback, so server-side download
 * errors come back through NotifyDownloadFromServerError and reach the same callbacks.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.IO;
using System.Net;

namespace Welletec.Pilot.UpdateManager
{
    public class ClientUpdateImpl: IClientUpdateApi, IDisposable, IServerUpdateCallback
    {
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly IServerUpdateApi _serverUpdateApi;
        /// <summary>
        /// Not readonly because it is installed after construction through SetClientUpdateManager.
        /// </summary>
        private IClientUpdateManagerCallbacks _clientUpdateMngrCallbacks;
        private readonly HttpPilotUpdateClient _client;

        public ClientUpdateImpl(string url, IWebProxy proxy, IChunkSizeStrategy chunkSizeStrategy)
        {
            _chunkSizeStrategy = chunkSizeStrategy;
            _client = new HttpPilotUpdateClient(url, proxy);
            // The connection is opened eagerly, so any failure to connect propagates out of this
            // constructor.
            _client.Connect(true);
            // Passing this registers the instance as the target of server callbacks.
            _serverUpdateApi = _client.GetServerUpdateApi(this);
        }

        public void SetClientUpdateManager(IClientUpdateManagerCallbacks callbacks)
        {
            _clientUpdateMngrCallbacks = callbacks;
        }

        public Version GetServerVersion()
        {
            return new Version(_serverUpdateApi.GetServerVersion());
        }

        /// <summary>
        /// The callbacks are told about the unavailable update before false is returned, so the
        /// listener sees an error even when the caller only checks the boolean.
        /// </summary>
        public bool CheckUpdateAvailability()
        {
            if (_serverUpdateApi.CheckUpdateAvailability())
                return true;
            _clientUpdateMngrCallbacks.UpdateUnavailable();
            return false;
        }

        /// <summary>
        /// Any exception thrown while the callbacks compare versions goes to the error overload
        /// instead of escaping. This includes an exception from a download that the comparison
        /// starts.
        /// </summary>
        public void CheckRecentVersion(Version serverVersion)
        {
            try
            {
                _clientUpdateMngrCallbacks.ReceiveRecentVersion(serverVersion);
            }
            catch (Exception e)
            {
                _clientUpdateMngrCallbacks.ReceiveRecentVersion(e);
            }
        }

        /// <summary>
        /// The package path is resolved from the prefix and the callbacks' environment. An empty
        /// path or a zero size is reported as a missing package. Success is reported only after the
        /// file is closed, and every exception becomes ReceiveDownload(e).
        /// </summary>
        public void DownloadUpdate(string tmpUpdateFilePathLocal, string packagePrefix)
        {
            try
            {
                var packagePathOnServer = _serverUpdateApi.GetPackagePathOnServer(packagePrefix, _clientUpdateMngrCallbacks.GetEnvironment());

                if (string.IsNullOrEmpty(packagePathOnServer))
                {
                    _clientUpdateMngrCallbacks.ReceiveDownload(new PilotUpdateException("Update package not found. Please contact your system administrator"));
                    return;
                }

                long fullLength = _serverUpdateApi.GetUpdatePackageSize(packagePathOnServer);

                if (fullLength == 0)
                {
                    _clientUpdateMngrCallbacks.ReceiveDownload(new PilotUpdateException("Update package not found. Please contact your system administrator"));
                    return;
                }

                // File.Create truncates any existing file, so each download starts from byte zero.
                // The using block closes the file before ReceiveDownload() renames it.
                using (Stream stream = File.Create(tmpUpdateFilePathLocal))
                {
                    _clientUpdateMngrCallbacks.DownloadStarted();
                    DoDownload(stream, fullLength, packagePathOnServer);
                }

                _clientUpdateMngrCallbacks.ReceiveDownload();
            }
            catch (Exception e)
            {
                _clientUpdateMngrCallbacks.ReceiveDownload(e);
            }
        }

        /// <summary>
        /// The stream's length doubles as the server offset: each round requests the next chunk at
        /// stream.Length and appends it. Example: with fullLength 2500 and a chunk size of 1000, it
        /// requests 1000 at 0, 1000 at 1000, then min(1000, 500) = 500 at 2000. It reports 40, 80
        /// and 100 percent, then stops when the remainder reaches 0.
        /// </summary>
        private void DoDownload(Stream stream, long fullLength, string packagePathOnServer)
        {
            stream.Seek(0, SeekOrigin.End);
            while (true)
            {
                var chunkSize = (int)Math.Min(_chunkSizeStrategy.GetDownloadChunkSize(), fullLength - stream.Length);
                if (chunkSize <= 0)
                    break;

                var additionalBytes = _serverUpdateApi.UploadUpdatePackageToClient(stream.Length, chunkSize, packagePathOnServer);
                // An empty reply would leave the offset unchanged and repeat the same request
                // forever, so it aborts the download instead.
                if (additionalBytes.Length == 0)
                    throw new PilotUpdateException("Update package download was interrupted. Please try again later");
                stream.Write(additionalBytes, 0, additionalBytes.Length);
                var percentage = (double)stream.Length / fullLength * 100;
                _clientUpdateMngrCallbacks.ReceiveDownload((int)percentage);
            }
        }

        /// <summary>
        /// The server's text is wrapped in a plain Exception and reported like any other download
        /// failure.
        /// </summary>
        public void NotifyDownloadFromServerError(string messageError)
        {
            _clientUpdateMngrCallbacks.ReceiveDownload(new Exception(messageError));
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
