/*
 * Holds project files by full path for later restoration. TryRestore follows the usual Try
 * pattern, and DeleteOutdated drops a given file.
 */
using System;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles.Queues
{
    public interface IAwaitingForRestore : IDisposable
    {
        void Add(string fullPath, ProjectFile projectFile);
        bool TryRestore(string fullPath, out ProjectFile projectFile);
        void DeleteOutdated(ProjectFile projectFile);
    }
}
