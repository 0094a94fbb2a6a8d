/*
 * Receives added, removed and updated notifications as object and file Guid pairs, plus an
 * initialization callback.
 */
using System;

namespace Welletec.Pilot.Client.Extensions
{
    public interface IExtensionWatcherListener
    {
        void OnAdded(Guid objId, Guid fileId);
        void OnRemoved(Guid objId, Guid fileId);
        void OnUpdated(Guid objId, Guid fileId);
        void OnInitialized();
    }
}
