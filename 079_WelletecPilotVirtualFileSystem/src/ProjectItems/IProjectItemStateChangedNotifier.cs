/*
 * A state listener that can also register further state listeners.
 */
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IProjectItemStateChangedNotifier : IProjectItemStateListener
    {
        void AddItemStateListener(IProjectItemStateListener listener);
    }
}
