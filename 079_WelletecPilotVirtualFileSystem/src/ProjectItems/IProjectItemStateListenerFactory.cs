/*
 * Builds the state listeners for a given storage; the result may hold several or none.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IProjectItemStateListenerFactory
    {
        IEnumerable<IProjectItemStateListener> CreateListeners(IPilotStorageInfo pilotStorageInfo);
    }
}
