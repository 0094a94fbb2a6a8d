/*
 * Contract for reacting to project items being opened and closed; it is disposable when no longer
 * needed.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    internal interface IAutoLockController : IDisposable
    {
        void OnOpened(ProjectItem item);

        void OnClosed(ProjectItem item);
    }
}
