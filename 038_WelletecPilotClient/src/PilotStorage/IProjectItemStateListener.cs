/*
 * Declares the callback contract through which changes to project files and directories are
 * reported. Each call carries the item's Guid, its path, a NotificationTrigger and a shown flag.
 * Add, edit and state-change calls also pass a ProjectFileState; removal calls do not.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Extends IDisposable, so whoever creates a listener must also dispose it.
    /// </summary>
    public interface IProjectItemStateListener:IDisposable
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
