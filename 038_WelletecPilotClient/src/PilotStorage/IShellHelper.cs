/*
 * Receives notice that a file or directory at a path was added, removed or changed.
 */
using System;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IShellHelper : IDisposable
    {
        void FileAdded(string path);
        void FileRemoved(string path);
        void DirectoryAdded(string path);
        void DirectoryRemoved(string path);
        void ItemChanged(string path);
    }
}
