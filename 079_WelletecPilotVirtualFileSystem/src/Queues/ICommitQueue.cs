/*
 * Disposable queue that takes project files to commit, with a second entry point that also
 * requests unlocking.
 */
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using System;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    public interface ICommitQueue : IDisposable
    {
        void Enqueue(ProjectFile projectFile);
        void EnqueueWithUnlock(ProjectFile projectFile);
    }
}
