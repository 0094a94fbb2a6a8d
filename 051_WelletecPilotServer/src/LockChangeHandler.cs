/*
 * Accepts lock requests during change handling: when the new state requests a lock, the object is
 * marked LockAccepted, unless an old state exists and is identical.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class LockChangeHandler : ISpecificChangeHandler
    {
        public Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            if (change.Old != null && change.Old.StateInfo.Equals(change.New.StateInfo))
                return Task.CompletedTask;

            if (change.New.StateInfo.State == ObjectState.LockRequested)
                obj.StateInfo.State = ObjectState.LockAccepted;

            return Task.CompletedTask;
        }
    }
}
