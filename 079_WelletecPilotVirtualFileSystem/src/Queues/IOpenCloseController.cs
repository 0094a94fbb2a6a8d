/*
 * Disposable sink that is told when a project item is opened and when it is closed.
 */
using System;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    public interface IOpenCloseController : IDisposable
    {
        void OnOpened(ProjectItem item);

        void OnClosed(ProjectItem item);
    }
}
