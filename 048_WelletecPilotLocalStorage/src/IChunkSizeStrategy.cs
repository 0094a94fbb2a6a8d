/*
 * Declares separate chunk sizes for uploads and downloads, each returned as an int.
 */
namespace Welletec.Pilot.LocalStorage
{
    public interface IChunkSizeStrategy
    {
        int GetUploadChunkSize();
        int GetDownloadChunkSize();
    }
}
