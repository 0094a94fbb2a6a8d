/*
 * Handles a lock change: an object whose new state is Locked is set to LockedByOther, and changes
 * whose old and new state info are equal leave it untouched.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class LockChangeHandler : ISpecificChangeHandler
    {
        public Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            if (change.Old != null && change.Old.StateInfo.Equals(change.New.StateInfo))
                return Task.CompletedTask;

            if (change.New.StateInfo.State == ObjectState.Locked)
                obj.StateInfo.State = ObjectState.LockedByOther;

            return Task.CompletedTask;
        }
    }
}
