using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.RealView
{
    /// <summary>
    /// Told by the client of the files that appear in the local storage; the photo browser asks it
    /// for the path of a photo that is not on the disk yet, and the callback gets the path once the
    /// file is there. The callbacks are shared by every instance, so the one the client composes
    /// and Instance are the same listener.
    /// </summary>
    [Export(typeof(IPilotStorageListener))]
    public class RealViewStorageListener : IPilotStorageListener
    {
        private static readonly ConcurrentDictionary<Guid, Action<string>> Callbacks = new ConcurrentDictionary<Guid, Action<string>>();

        public static RealViewStorageListener Instance { get; } = new RealViewStorageListener();

        public void AddCallback(Guid id, Action<string> callback)
        {
            Callbacks[id] = callback;
        }

        /// <summary>
        /// Drops the callbacks still waiting.
        /// </summary>
        public void Invalidate()
        {
            Callbacks.Clear();
        }

        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger)
        {
            OnFile(id, path);
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger)
        {
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger)
        {
            OnFile(id, path);
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger)
        {
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger)
        {
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger)
        {
            OnFile(id, path);
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger)
        {
        }

        private static void OnFile(Guid id, string path)
        {
            if (Callbacks.TryRemove(id, out var callback))
                callback(path);
        }
    }
}
