/*
 * Receives the id of each item once it has loaded.
 */
using System;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    public interface ILoadedWatchdog
    {
        void OnItemLoaded(Guid id);
    }
}
