/*
 * Receives add, remove and edit events and state-change events for projected files and
 * directories, each with the object id, its path, the NotificationTrigger and a shown flag. Add,
 * edit and state-change events also carry the item's ProjectFileState; remove events do not.
 * Listeners are disposable, so whoever holds them must release them.
 */
using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IProjectItemStateListener : IDisposable
    {
        void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown);
        void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown);
        void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown);

        void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown);
        void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown);

        void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown);
        void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown);
    }
}
