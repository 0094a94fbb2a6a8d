/*
 * Wraps file deletion and access-time lookup so that neither throws to the caller.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Client
{
    internal interface IFileCleanerProvider
    {
        void Delete(string path);
        DateTime GetLastAccessTime(string path);
    }

    internal class FileCleanerProvider : IFileCleanerProvider
    {
        public void Delete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch {
                // ignored
            }
        }

        public DateTime GetLastAccessTime(string path)
        {
            try
            {
                return File.GetLastAccessTime(path);
            }
            catch
            {
                // Returning the current time makes the elapsed time about zero, so a file whose
                // access time cannot be read is kept.
                return DateTime.Now;
            }
            
        }
    }
}
