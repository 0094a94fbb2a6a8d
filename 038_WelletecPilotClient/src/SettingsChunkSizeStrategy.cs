/*
 * Supplies upload and download chunk sizes, read once from the application settings when the
 * object is built, with defaults used when a setting is zero.
 */
namespace Welletec.Pilot.Client
{
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.LocalStorage;

    internal class SettingsChunkSizeStrategy : IChunkSizeStrategy
    {
        private readonly int _uploadSize;
        private readonly int _downloadSize;

        public SettingsChunkSizeStrategy(IApplicationSettingsProvider settingsProvider)
        {
            var uploadChunkSize = settingsProvider.Settings.UploadChunkSize;
            var downloadChunkSize = settingsProvider.Settings.DownloadChunkSize;

            // Zero means unset. Uploads then fall back to 32768 and downloads to 65536. Any
            // non-zero value is used unchanged.
            _uploadSize = uploadChunkSize == 0 ? 32768 : uploadChunkSize;
            _downloadSize = downloadChunkSize == 0 ? 65536 : downloadChunkSize;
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
