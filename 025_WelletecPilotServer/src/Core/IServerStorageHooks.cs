/*
 * Declares the ObjectUpdated hook, whose arguments carry the writing storage and the change.
 */
using System;

namespace Welletec.Pilot.Server.Core
{
    public interface IServerStorageHooks
    {
       event EventHandler<ObjectUpdatedHookEventArgs> ObjectUpdated;
    }
}
