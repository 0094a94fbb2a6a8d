/*
 * Internal disposable contract that receives paired open and close notifications for a
 * ProjectItem.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    internal interface IOpenCloseController : IDisposable
    {
        void OnOpened(ProjectItem item);
        void OnClosed(ProjectItem item);
    }
}
