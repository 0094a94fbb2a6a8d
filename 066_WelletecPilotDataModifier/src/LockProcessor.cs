using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class LockProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            // New objects are never checked for locking.
            if (change.Old == null)
                return;
            if (change.Old.StateInfo.State != change.New.StateInfo.State
                && change.New.StateInfo.State == ObjectState.LockRequested)
            {
                var access = await context.CheckAccessAsync(change.Old);
                bool isLockingAllowed = access.HasFlag(AccessLevel.EditFiles);
                // LockAccepted counts as already locked, so a new lock on it is undone.
                bool isAlreadyLocked = change.Old.StateInfo.State == ObjectState.LockAccepted;
                // A lock without EditFiles, or on a LockAccepted object, is reverted to the old
                // state.
                if (!isLockingAllowed || isAlreadyLocked)
                {
                    var newObj = context.RequestChanging(change.New);
                    newObj.StateInfo.SetState(change.Old.StateInfo);
                }
            }
        }
    }
}
