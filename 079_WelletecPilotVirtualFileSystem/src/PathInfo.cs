/*
 * Carries the display and state attributes of one virtual-drive path, with the lock details
 * grouped in a separate PathLockInfo object.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.VirtualFileSystem
{
    public class PathInfo
    {
        public PathInfo()
        {
            // LockInfo is created here and its setter is private, so callers fill in its fields
            // instead of replacing it, and it is not null after construction.
            LockInfo = new PathLockInfo();
        }

        public string Path { get; set; }
        public PilotStorageIcon Icon { get; set; }
        public ProjectFileState State { get; set; }
        public ProjectFileState ChildrenState { get; set; }
        public bool HasHistory { get; set; }
        public SubscriptionState SubscriptionState { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsProject { get; set; }
        public bool IsUnmountable { get; set; }
        public bool IsEcm { get; set; }
        public bool IsSecret { get; set; }

        public PathLockInfo LockInfo { get; private set; }

        public bool IsReadOnly { get; set; }

        public ObjectState ObjectState { get; set; }
    }

    public class PathLockInfo
    {
        public LockState State { get; set; }
        public bool IsLockedMyself { get; set; }
        public string PersonActualName { get; set; }
    }
}
