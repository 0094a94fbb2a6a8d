/*
 * Reads external files by path, returning metadata as ExternalFileInfo and content as a Stream.
 */
using System.IO;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Services
{
    public interface IExternalFilesService
    {
        ExternalFileInfo GetFileInfo(string filePath);
        Stream OpenRead(string filePath);
    }
}
