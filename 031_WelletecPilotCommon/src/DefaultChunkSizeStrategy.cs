/*
 * Supplies one fixed chunk size, 524288 (512 × 1024), for both uploads and downloads.
 */
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Common
{
    public class DefaultChunkSizeStrategy : IChunkSizeStrategy
    {
        public int GetUploadChunkSize()
        {
            return 524288;
        }

        public int GetDownloadChunkSize()
        {
            return 524288;
        }
    }
}
