/*
 * Exposes one event, ObjectUpdated, whose handlers receive ObjectUpdatedHookEventArgs.
 */
using System;

namespace Welletec.Pilot.Server
{
    public interface IServerStorageHooks
    {
        event EventHandler<ObjectUpdatedHookEventArgs> ObjectUpdated;
    }
}
