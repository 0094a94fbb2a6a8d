/*
 * Downloads an update package from the update server in chunks into a local temporary file.
 * Progress, completion and errors are reported only through a registered callback. The server API
 * is obtained in the constructor with this object passed as its callback, so server-side download
 * errors reach that same callback. DownloadUpdate resolves the package path for this process's
 * bitness and checks its size. DoDownload then pulls chunks until the file reaches that size.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal class ClientUpdateImpl : IClientUpdateApi, IServerUpdateCallback
    {
        private readonly IEnvironmentProvider _environmentProvider;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly IServerUpdateApi _serverUpdateApi;
        /// <summary>
        /// Set by RegisterUpdateDownloadCallback; until then, every report is skipped by the
        /// null-conditional calls.
        /// </summary>
        private IDownloadUpdatePackCallback _downloadUpdatePackCallback;

        public ClientUpdateImpl(IServerUpdateApiProvider serverUpdateApiProvider, IEnvironmentProvider environmentProvider, IChunkSizeStrategy chunkSizeStrategy)
        {
            _environmentProvider = environmentProvider;
            _chunkSizeStrategy = chunkSizeStrategy;
            _serverUpdateApi = serverUpdateApiProvider.GetServerUpdateApi(this);
        }

        public Version GetRecentVersion()
        {
            var stringVersion = _serverUpdateApi.GetServerVersion();
            // The server's version string must parse as a Version, or the Version constructor
            // throws.
            return new Version(stringVersion);
        }

        public Task DownloadUpdate(string tmpUpdateFilePathLocal, string packagePrefix)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    var packagePathOnServer = _serverUpdateApi.GetPackagePathOnServer(packagePrefix, _environmentProvider.GetEnvironment());
                    // An empty path means there is no package for this prefix and bitness. Nothing
                    // is written, and the callback receives UpdatePackageNotFoundException.
                    if (string.IsNullOrEmpty(packagePathOnServer))
                    {
                        _downloadUpdatePackCallback?.ReceiveDownload(new UpdatePackageNotFoundException("Update package not found. Please contact your system administrator"));
                        return;
                    }
                    var fullLength = _serverUpdateApi.GetUpdatePackageSize(packagePathOnServer);

                    if (fullLength == 0)
                    {
                        _downloadUpdatePackCallback?.ReceiveDownload(new UpdatePackageSizeException("Update package found. Update package size is 0. Please contact your system administrator"));
                        return;
                    }
                    // File.Create truncates any earlier file, so each download starts from byte
                    // zero.
                    using (var stream = File.Create(tmpUpdateFilePathLocal))
                    {
                        DoDownload(stream, fullLength, packagePathOnServer);
                    }
                    _downloadUpdatePackCallback?.ReceiveDownload();
                }
                catch (Exception e)
                {
                    _downloadUpdatePackCallback?.ReceiveDownload(e);
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void RegisterUpdateDownloadCallback(IDownloadUpdatePackCallback downloadUpdatePackCallback)
        {
            _downloadUpdatePackCallback = downloadUpdatePackCallback;
        }

        private void DoDownload(Stream stream, long fullLength, string packagePathOnServer)
        {
            // Метод переставит позицию потока в конец если запустили не с начала
            stream.Seek(0, SeekOrigin.End);

            while (true)
            {
                // Кол-во запрашиваемых байт
                var requestedChunkSize = (int)Math.Min(_chunkSizeStrategy.GetDownloadChunkSize(), fullLength - stream.Length);

                if (requestedChunkSize <= 0)
                {
                    break;
                }

                // stream.Length is passed as the server-side offset, so each request continues
                // exactly where the file ends.
                byte[] chunkData = _serverUpdateApi.UploadUpdatePackageToClient(stream.Length, requestedChunkSize, packagePathOnServer);
                // An empty chunk aborts the download. The exception is caught in DownloadUpdate
                // and passed to the callback, so the task itself does not fault.
                if (chunkData.Length == 0)
                    throw new UpdateException("Update package download was interrupted. Please try again later");
                stream.Write(chunkData, 0, chunkData.Length);
                var percentage = (double)stream.Length / fullLength * 100;
                _downloadUpdatePackCallback?.ReceiveDownload((int)percentage);
            }
        }

        public void NotifyUploadToServerError(string error)
        {
        }

        /// <summary>
        /// Server-side errors are wrapped in UpdateException, the same base type that local
        /// download failures use.
        /// </summary>
        public void NotifyDownloadFromServerError(string messageError)
        {
            _downloadUpdatePackCallback?.ReceiveDownload(new UpdateException(messageError));
        }
    }

    [Serializable]
    internal class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class UpdatePackageNotFoundException : UpdateException
    {
        public UpdatePackageNotFoundException(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class UpdatePackageSizeException : UpdateException
    {
        public UpdatePackageSizeException(string message) : base(message)
        {
        }
    }

    class DefaultChunkSizeStrategy : IChunkSizeStrategy
    {
        public int GetUploadChunkSize()
        {
            return 512 * 1024;
        }

        public int GetDownloadChunkSize()
        {
            return 512 * 1024;
        }
    }
}
