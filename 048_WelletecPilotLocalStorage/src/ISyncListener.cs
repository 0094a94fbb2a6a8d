/*
 * Adds an object with its title to synchronization tracking, or removes it by id.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface ISyncListener
    {
        void AddSyncObject(Guid id, string title);
        void RemoveSyncObject(Guid id);
    }
}
