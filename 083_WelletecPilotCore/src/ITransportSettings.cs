namespace Welletec.Pilot.Core
{
    /// <summary>
    /// The upload and download chunk sizes are set independently.
    /// </summary>
    public interface ITransportSettings
    {
        /// <summary>
        /// Chunk size for uploading to server
        /// </summary>
        int UploadChunkSize { get; set; }
        /// <summary>
        /// Chunk size for downloading from server
        /// </summary>
        int DownloadChunkSize { get; set; }
    }
}
