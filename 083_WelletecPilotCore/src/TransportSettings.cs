/*
 * Holds upload and download chunk sizes as plain settable integers.
 */
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Core
{
    public class TransportSettings : ITransportSettings
    {
        public int UploadChunkSize { get; set; }
        public int DownloadChunkSize { get; set; }
    }
}
