/*
 * Deletes files on a best-effort basis. The read-only flag is cleared first because File.Delete
 * refuses read-only files, and any failure is swallowed so callers never see an exception.
 */
using System;
using System.IO;

namespace Welletec.Pilot.BimViewer.Tools
{
    internal static class FileHelper
    {
        public static void DeleteFile(string filename)
        {
            // Errors from either step are swallowed here, such as a locked file or an invalid
            // path.
            try
            {
                RemoveReadOnlyFlagFile(filename);
                File.Delete(filename);
            }
            catch (Exception)
            {
            }
        }

        public static void RemoveReadOnlyFlagFile(string filename)
        {
            if (!File.Exists(filename))
                return;

            var attributes = File.GetAttributes(filename);
            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                File.SetAttributes(filename, FileAttributes.Normal);
            }
        }
    }
}
