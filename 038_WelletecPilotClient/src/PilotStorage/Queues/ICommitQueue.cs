/*
 * Queue contract for ProjectFile commits, with a second entry point that also asks for an unlock.
 * It is disposable, so its owner must dispose it.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    public interface ICommitQueue : IDisposable
    {
        void Enqueue(ProjectFile projectFile);
        void EnqueueWithUnlock(ProjectFile projectFile);
    }
}
