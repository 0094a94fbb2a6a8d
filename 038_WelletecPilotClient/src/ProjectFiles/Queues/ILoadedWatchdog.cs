/*
 * Receives notifications that an item, identified by Guid, has loaded.
 */
using System;

namespace Welletec.Pilot.Client.ProjectFiles.Queues
{
    public interface ILoadedWatchdog
    {
        void OnItemLoaded(Guid id);
    }
}
