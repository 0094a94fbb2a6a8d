/*
 * Supports chunked uploads: a target directory is prepared, each chunk is written at its byte
 * offset into the destination file, and files can be deleted with failures only logged.
 */
using System.IO;
using log4net;

namespace Welletec.Pilot.Server
{
    static class FileUtils
    {
        internal static void PutFileChunkToServer(string destinationPath, byte[] buffer, long pos)
        {
            // OpenOrCreate keeps existing content, so chunks written earlier survive;
            // FileShare.Read lets others read but not write while this chunk is written.
            using var destFile = new FileStream(destinationPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            // Seeking past the current end extends the file, so a chunk at offset 4096 lands at
            // 4096 even when the file is still shorter.
            destFile.Seek(pos, SeekOrigin.Begin);
            destFile.Write(buffer, 0, buffer.Length);
        }

        internal static void CreateCleanDirectory(string directory, long pos)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            else if (pos == 0)
            {
                // An existing directory is emptied only for offset zero, the start of a new
                // upload; later chunks keep its files, and subdirectories are never touched.
                foreach (var oldUpdatePackage in Directory.GetFiles(directory))
                {
                    // Attributes such as read-only are cleared first because File.Delete fails on
                    // a read-only file.
                    File.SetAttributes(oldUpdatePackage, FileAttributes.Normal);
                    File.Delete(oldUpdatePackage);
                }
            }
        }

        internal static void SafeDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (System.Exception ex)
            {
                LogManager.GetLogger(typeof(FileUtils)).Error(ex.Message, ex);
            }
        }
    }
}
