/*
 * Declares locking and unlocking of project items, and is disposable.
 */
namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    using System;
    using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;

    internal interface IAutoLockFilesQueue : IDisposable
    {
        void LockFile(ProjectItem item);
        void UnlockFile(ProjectItem item);
    }
}
