/*
 * Deletes a path and reports the path's last access time.
 */
using System;

namespace Welletec.Pilot.Client
{
    public interface IFileCleanerProvider
    {
        void Delete(string path);
        DateTime GetLastAccessTime(string path);
    }
}
