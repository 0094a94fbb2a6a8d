using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Told of files and folders appearing, changing and going in the local storage; paths are
    /// absolute.
    /// </summary>
    public interface IPilotStorageListener
    {
        void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger);
        void FileRemoved(Guid id, string path, NotificationTrigger trigger);
        void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger);
        void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger);
        void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger);
        void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger);
        void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger);
    }
}
