using System;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// The drive's item notifier on Linux (PilotStorage makes it with itself): there is no shell
    /// to refresh, so the events go to the listeners only while the storage is mounted, when the
    /// paths they carry lie under its mount point.
    /// </summary>
    public class ProjectItemStateChangedNotifierLinux : ProjectItemStateChangedNotifier
    {
        private readonly IPilotStorageInfo _storage;

        public ProjectItemStateChangedNotifierLinux(IPilotStorageInfo storage)
        {
            _storage = storage;
        }

        public override void Notify(Action<IProjectItemStateListener> notification)
        {
            if (!_storage.IsMounted)
                return;
            base.Notify(notification);
        }
    }
}
