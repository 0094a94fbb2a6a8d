using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Hands the drive's item state notifications on to a listener on the given dispatcher's
    /// thread, each with the given priority; once disposed it hands on nothing more.
    /// </summary>
    public class ProjectItemStateListenerDispatcher : IProjectItemStateListener
    {
        private readonly IProjectItemStateListener _listener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly int _priority;
        private volatile bool _disposed;

        public ProjectItemStateListenerDispatcher(IProjectItemStateListener listener, IContextThreadDispatcher dispatcher, int priority)
        {
            _listener = listener;
            _dispatcher = dispatcher;
            _priority = priority;
        }

        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.FileAdded(id, path, state, trigger, shown));
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.FileRemoved(id, path, trigger, shown));
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.FileEdited(id, path, state, trigger, shown));
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.DirectoryAdded(id, path, state, trigger, shown));
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.DirectoryRemoved(id, path, trigger, shown));
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.FileStateChanged(id, path, newState, trigger, shown));
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            Dispatch(() => _listener.DirectoryStateChanged(id, path, newState, trigger, shown));
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void Dispatch(Action action)
        {
            if (_disposed)
                return;
            _dispatcher.BeginInvoke(() =>
            {
                if (!_disposed)
                    action();
            }, _priority);
        }
    }
}
