/*
 * Reads the extension and length of a file on the local file system through FileInfo and opens it
 * for reading; ExternalFileInfo only carries those two values.
 */
using System.IO;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Services
{
    /// <summary>
    /// Файл во внешней файловой системе
    /// </summary>
    public class ExternalFileInfo
    {
        public string Extension { get; }
        public long Size { get; }

        public ExternalFileInfo(string extension, long size)
        {
            Extension = extension;
            Size = size;
        }
    }

    public class ExternalFilesService : IExternalFilesService
    {
        public ExternalFileInfo GetFileInfo(string filePath)
        {
            var info = new FileInfo(filePath);
            return new ExternalFileInfo(info.Extension, info.Length);
        }
        
        public Stream OpenRead(string filePath)
        {
            // FileShare.ReadWrite lets the file be opened while other handles still read or write
            // it; the caller owns the returned stream and must dispose it.
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
