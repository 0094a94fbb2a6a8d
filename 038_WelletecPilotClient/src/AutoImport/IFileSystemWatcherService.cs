/*
 * Takes a path to watch and raises Changed with file-system event arguments.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Client.AutoImport
{
    public interface IFileSystemWatcherService
    {
        void SetPath(string path);
        event EventHandler<FileSystemEventArgs> Changed;
    }
}
