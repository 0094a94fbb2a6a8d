/*
 * Base contract shared by IFileItem and IFolderItem. It covers the hidden flag, three timestamps
 * and a ProjectFileState. Its add, remove and change notifications each take a
 * NotificationTrigger.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public interface IItem
    {
        bool IsHidden { get; }

        System.DateTime LastAccessTime { get; }

        System.DateTime LastWriteTime { get; }

        System.DateTime CreationTime { get; }

        ProjectFileState State { get; }

        void NotifyItemAdded(NotificationTrigger trigger);

        void NotifyItemRemoved(NotificationTrigger trigger);

        void NotifyItemChanged(NotificationTrigger trigger);
    }
}
