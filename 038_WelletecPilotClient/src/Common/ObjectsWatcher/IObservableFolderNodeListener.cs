/*
 * Internal listener that receives added, updated and removed notifications, each keyed by a Guid.
 */
using System;

namespace Welletec.Pilot.Client.Common.ObjectsWatcher
{
    internal interface IObservableFolderNodeListener
    {
        void OnAdded(Guid id);
        void OnUpdated(Guid id);
        void OnRemoved(Guid id);
    }
}
