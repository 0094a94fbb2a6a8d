/*
 * Common item contract: hidden flag, access, write and creation times, project file state, and
 * added, removed or changed notifications.
 */
using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public interface IItem
    {
        bool IsHidden { get; }
        DateTime LastAccessTime { get; }
        DateTime LastWriteTime { get; }
        DateTime CreationTime { get; }
        ProjectFileState State { get; }
        void NotifyAdded();
        void NotifyRemoved();
        void NotifyItemChanged();
    }
}
