/*
 * Disposable notifier for files and directories being added or removed, and for changes to any
 * item, each identified by path.
 */
using System;
using System.IO.Pipes;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.ProjectFiles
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
