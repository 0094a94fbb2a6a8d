/*
 * Writes uploaded byte chunks into files at given offsets, prepares a target directory for an
 * upload, and deletes single files while logging failures instead of throwing.
 * CreateCleanDirectory treats offset 0 as the start of a new upload.
 */
using System.IO;
using log4net;

namespace Welletec.Pilot.Server
{
    internal static class FileUtils
    {
        internal static void PutFileChunkToServer(string destinationPath, byte[] buffer, long pos)
        {
            // OpenOrCreate keeps existing bytes, so a file built over several calls gets each
            // chunk at its own offset without being truncated.
            using var stream = new FileStream(destinationPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            stream.Seek(pos, SeekOrigin.Begin);
            stream.Write(buffer, 0, buffer.Length);
        }

        internal static void CreateCleanDirectory(string directory, long pos)
        {
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            else
            {
                // At offset 0 only the directory's top-level files are removed, and subdirectories
                // stay; at any later offset existing files are kept.
                if (pos == 0)
                {
                    string[] files = Directory.GetFiles(directory);

                    foreach (string file in files)
                    {
                        // Resetting attributes to Normal lets read-only files be deleted too.
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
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
