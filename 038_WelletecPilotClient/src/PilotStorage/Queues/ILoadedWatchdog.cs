/*
 * Contract that is told an item's Guid when that item has finished loading.
 */
using System;

namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    public interface ILoadedWatchdog
    {
        void OnItemLoaded(Guid id);
    }
}
