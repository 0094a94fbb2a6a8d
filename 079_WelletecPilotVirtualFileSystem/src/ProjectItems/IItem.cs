/*
 * Shared contract for projected files and folders: timestamps, a hidden flag, project state,
 * mountability, and three hooks for added, removed and changed notifications. NotificationTrigger
 * tells those hooks whether a change comes from loading or from an update. NotificationMode
 * chooses between suppressing and sending notifications.
 */
using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IItem
    {
        /// <summary>
        /// Внутренний флаг скрытности файла (на файловой системе)
        /// </summary>
        bool IsHidden { get; }

        DateTime LastAccessTime { get; }

        DateTime LastWriteTime { get; }

        DateTime CreationTime { get; }

        ProjectFileState State { get; }

        bool IsMountable { get; }

        void NotifyItemAdded(NotificationTrigger trigger);

        void NotifyItemRemoved(NotificationTrigger trigger);

        void NotifyItemChanged(NotificationTrigger trigger);
    }

    public enum NotificationTrigger
    {
        Loading,
        Update
    }

    public enum NotificationMode
    {
        Suppress,
        Notify
    }
}
