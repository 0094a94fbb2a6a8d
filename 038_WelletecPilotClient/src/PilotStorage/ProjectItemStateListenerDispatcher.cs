/*
 * Wraps a listener so that every item notification is first checked against a kind filter and a
 * disposed flag, then queued on a dispatcher at a fixed priority instead of running on the
 * caller's thread. Each public notification method maps to File or Directory and funnels into
 * Dispatch, which holds the only logic. The wrapped listener is called only from the queued
 * action, never directly.
 */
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
        /// <summary>
        /// Defaults to both kinds (File | Directory = 3); only the filter constructor narrows it.
        /// </summary>
        private readonly ProjectItemTypeFilter _filter = ProjectItemTypeFilter.File | ProjectItemTypeFilter.Directory;
        /// <summary>
        /// Volatile because Dispose may run on one thread while queued actions test the flag on the
        /// dispatcher's thread.
        /// </summary>
        private volatile bool _disposed;

        public ProjectItemStateListenerDispatcher(IProjectItemStateListener listener, IContextThreadDispatcher dispatcher, int priority)
        {
            _listener = listener;
            _dispatcher = dispatcher;
            _priority = priority;
        }

        /// <summary>
        /// Hands on the notifications of the kinds of items the filter names only, at the priority
        /// the drive's other listeners take (6).
        /// </summary>
        public ProjectItemStateListenerDispatcher(IProjectItemStateListener listener, IContextThreadDispatcher dispatcher, ProjectItemTypeFilter filter)
            : this(listener, dispatcher, 6)
        {
            // Runs after the chained constructor and replaces the default of both kinds. A filter
            // of 0 passes nothing, since HasFlag(kind) is then false for every kind.
            _filter = filter;
        }

        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.File, () => _listener.FileAdded(id, path, state, trigger, shown));
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.File, () => _listener.FileRemoved(id, path, trigger, shown));
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.File, () => _listener.FileEdited(id, path, state, trigger, shown));
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.Directory, () => _listener.DirectoryAdded(id, path, state, trigger, shown));
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.Directory, () => _listener.DirectoryRemoved(id, path, trigger, shown));
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.File, () => _listener.FileStateChanged(id, path, newState, trigger, shown));
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            Dispatch(ProjectItemTypeFilter.Directory, () => _listener.DirectoryStateChanged(id, path, newState, trigger, shown));
        }

        public void Dispose()
        {
            // Only stops forwarding; the wrapped listener is not disposed or released here.
            // Actions already queued see the flag and do nothing.
            _disposed = true;
        }

        private void Dispatch(ProjectItemTypeFilter kind, Action action)
        {
            // Example: with the filter File (1), DirectoryAdded passes Directory (2). Since 1 & 2
            // is 0, HasFlag is false and nothing is queued.
            if (_disposed || !_filter.HasFlag(kind))
                return;
            _dispatcher.BeginInvoke(() =>
            {
                // Checked again on the dispatcher thread because Dispose can come between queueing
                // and running. Without this check, the listener could get calls after the wrapper
                // was disposed.
                if (!_disposed)
                    action();
            }, _priority);
        }
    }

    /// <summary>
    /// The kinds of drive items whose state notifications a ProjectItemStateListenerDispatcher
    /// hands on.
    /// </summary>
    [Flags]
    public enum ProjectItemTypeFilter
    {
        File = 1,
        Directory = 2
    }
}
