/*
 * Undoes a move to Locked on an existing object by restoring its old state info when the person
 * lacks the UnLock flag on the old object, or when the object was SystemLocked before. New objects
 * pass through, since there is no earlier state to check against or restore.
 */
#region


using Welletec.Pilot.DataClasses;

#endregion

namespace Welletec.Pilot.Core
{
    internal class LockProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            if (change.Old == null)
                return;

            if (change.Old.StateInfo.State != change.New.StateInfo.State && change.New.StateInfo.State == ObjectState.Locked)
            {
                var hasUnLockPermission = context.CheckAccess(change.Old).HasFlag(AccessLevel.UnLock);
                var wasStateLocked = change.Old.StateInfo.State == ObjectState.SystemLocked;
                if (!hasUnLockPermission || wasStateLocked)
                {
                    var dObject = context.RequestChanging(change.New);
                    dObject.StateInfo.SetState(change.Old.StateInfo);
                }
            }
        }
    }
}
