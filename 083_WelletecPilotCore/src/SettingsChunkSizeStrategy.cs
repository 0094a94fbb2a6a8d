/*
 * Reads the upload and download chunk sizes from the transport settings once, at construction, and
 * returns them unchanged afterwards. A setting of 0 counts as unset and is replaced by 524288. Any
 * other value, including a negative one, is kept as it is.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Core
{
    public class SettingsChunkSizeStrategy : IChunkSizeStrategy
    {
        private readonly int _uploadSize;
        private readonly int _downloadSize;

        public SettingsChunkSizeStrategy(ITransportSettings settingsProvider)
        {
            var uploadSize = settingsProvider.UploadChunkSize;
            var downloadSize = settingsProvider.DownloadChunkSize;

            _uploadSize = uploadSize == 0 ? 524288 : uploadSize;
            _downloadSize = downloadSize == 0 ? 524288 : downloadSize;
        }

        public int GetUploadChunkSize()
        {
            return _uploadSize;
        }

        public int GetDownloadChunkSize()
        {
            return _downloadSize;
        }
    }
}
