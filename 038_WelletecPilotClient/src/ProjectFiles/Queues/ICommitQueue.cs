/*
 * Disposable queue accepting project files to be committed.
 */
using System;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles.Queues
{
    public interface ICommitQueue : IDisposable
    {
        void Enqueue(ProjectFile projectFile);
    }
}
