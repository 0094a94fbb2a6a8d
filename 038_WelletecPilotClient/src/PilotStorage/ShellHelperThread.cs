/*
 * Passes file system change notifications to ShellHelper on a dedicated background thread, so
 * callers only enqueue and return. Each accepted notification becomes a path-and-type pair. A
 * concurrent hash set keeps at most one equal pair waiting at a time, so repeated changes to the
 * same path collapse into one. The worker takes pairs in order and removes each from the set
 * before calling the matching ShellHelper method. Only Update triggers for shown items are
 * accepted, and with stateChangesOnly set only state changes get through.
 */
using Welletec.Pilot.Client.WinAPI;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Welletec.Pilot.Client.PilotStorage
{
    public class ShellHelperThread : IProjectItemStateListener, IDisposable
    {
        /// <summary>
        /// Equals and GetHashCode make two notifications with the same path and type count as
        /// duplicates in the hash set.
        /// </summary>
        private struct Notification
        {
            public string Path { get; }
            public NotificationType NotificationType { get; }

            public Notification(string path, NotificationType notificationType)
            {
                Path = path;
                NotificationType = notificationType;
            }

            private bool Equals(Notification other)
            {
                return string.Equals(Path, other.Path) && NotificationType == other.NotificationType;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                    return false;
                return obj is Notification && Equals((Notification)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Example: for a path with hash h and type FileEdited (2), the hash is (h *
                    // 397) ^ 2. A null path hashes as 0, and unchecked lets the multiplication
                    // wrap instead of throwing.
                    return ((Path != null ? Path.GetHashCode() : 0) * 397) ^ (byte)NotificationType;
                }
            }
        }

        /// <summary>
        /// Backed by byte so the hash code can use the value directly. OnItemStateChanged stands
        /// for both file and directory state changes.
        /// </summary>
        private enum NotificationType : byte
        {
            FileAdded,
            FileRemoved,
            FileEdited,
            DirectoryAdded,
            DirectoryRemoved,
            OnItemStateChanged
        }

        private readonly ShellHelper _shellHelper;
        private readonly bool _stateChangesOnly;
        private readonly BlockingCollection<Notification> _notifications = new BlockingCollection<Notification>();
        private readonly ConcurrentHashSet<Notification> _notificationsHashSet = new ConcurrentHashSet<Notification>();

        public ShellHelperThread(ShellHelper shellHelper, bool stateChangesOnly = false)
        {
            _shellHelper = shellHelper;
            _stateChangesOnly = stateChangesOnly;

            // As a background thread it does not keep the process alive. It runs until Dispose
            // completes the collection.
            var thread = new Thread(Processing)
            {
                IsBackground = true
            };
            thread.Start();
        }

        private void Processing()
        {
            foreach (var n in _notifications.GetConsumingEnumerable())
            {
                // Removing the pair before handling it means a change that arrives while
                // ShellHelper is busy with the same path is queued again rather than dropped.
                _notificationsHashSet.TryRemove(n);
                // After Dispose, the loop stops at the next item it takes, dropping that item and
                // any still queued.
                if (_notifications.IsAddingCompleted)
                    return;

                switch (n.NotificationType)
                {
                    case NotificationType.FileAdded:
                        _shellHelper.FileAdded(n.Path);
                        break;
                    case NotificationType.FileRemoved:
                        _shellHelper.FileRemoved(n.Path);
                        break;
                    case NotificationType.FileEdited:
                        _shellHelper.FileEdited(n.Path);
                        break;
                    case NotificationType.DirectoryAdded:
                        _shellHelper.DirectoryAdded(n.Path);
                        break;
                    case NotificationType.DirectoryRemoved:
                        _shellHelper.DirectoryRemoved(n.Path);
                        break;
                    case NotificationType.OnItemStateChanged:
                        _shellHelper.OnItemStateChanged(n.Path);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public void Dispose()
        {
            // After this, Add on the collection throws InvalidOperationException, so no
            // notification may be sent once Dispose has run.
            _notifications.CompleteAdding();
        }

        public void FileAdded(Guid id, string path, ProjectFileState state, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            // Example: an Update trigger for a shown file is queued when stateChangesOnly is
            // false. Any other trigger, a hidden item, or stateChangesOnly set to true drops it.
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown && !_stateChangesOnly)
                Notify(path, NotificationType.FileAdded);
        }

        public void FileRemoved(Guid id, string path, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown && !_stateChangesOnly)
                Notify(path, NotificationType.FileRemoved);
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown && !_stateChangesOnly)
                Notify(path, NotificationType.FileEdited);
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown && !_stateChangesOnly)
                Notify(path, NotificationType.DirectoryAdded);
        }

        public void DirectoryRemoved(Guid id, string path, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown && !_stateChangesOnly)
                Notify(path, NotificationType.DirectoryRemoved);
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            // State changes skip the stateChangesOnly check, so they are queued in both modes.
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown)
                Notify(path, NotificationType.OnItemStateChanged);
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (trigger == VirtualFileSystem.ProjectItems.NotificationTrigger.Update && shown)
                Notify(path, NotificationType.OnItemStateChanged);
        }

        private void Notify(string path, NotificationType notificationType)
        {
            var n = new Notification(path, notificationType);
            // TryAdd fails when an equal notification is already waiting, and then nothing is
            // queued.
            if (_notificationsHashSet.TryAdd(n))
                _notifications.Add(n);
        }
    }
}
