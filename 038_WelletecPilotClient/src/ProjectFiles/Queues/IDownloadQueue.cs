/*
 * Disposable queue accepting project files for download and reporting whether it is empty.
 */
using System;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles.Queues
{
    public interface IDownloadQueue : IDisposable
    {
        void Enqueue(ProjectFile projectFile);
        bool IsEmpty { get; }
    }
}
