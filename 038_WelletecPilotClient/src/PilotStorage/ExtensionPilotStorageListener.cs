/*
 * Forwards file and directory change notifications from the virtual file system to extensions that
 * implement the SDK IPilotStorageListener. The constructor reads the list of those extensions, and
 * it is read again whenever the extensions service raises Changed. Each notification method
 * returns at once when no listener is registered. Otherwise it converts the storage path to an
 * absolute path once and calls the matching method on every listener, casting the trigger to the
 * SDK enum. The shown flag is not passed on to listeners.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using IPilotStorageListener = Welletec.Pilot.SDK.IPilotStorageListener;
using NotificationTrigger = Welletec.Pilot.SDK.NotificationTrigger;

namespace Welletec.Pilot.Client.PilotStorage
{
    class ExtensionPilotStorageListener : IProjectItemStateListener
    {
        private readonly IExtensionsService _extensionsService;
        private readonly IPilotStorageInfo _pilotStorageInfo;
        /// <summary>
        /// Replaced as a whole rather than changed in place, so a loop already running over the old
        /// list keeps that list while an update assigns a new one.
        /// </summary>
        private List<IPilotStorageListener> _listeners = new List<IPilotStorageListener>();

        public ExtensionPilotStorageListener(IExtensionsService extensionsService, IPilotStorageInfo pilotStorageInfo)
        {
            _extensionsService = extensionsService;
            _pilotStorageInfo = pilotStorageInfo;
            // Subscribing and then loading once fills the list even if Changed is never raised.
            _extensionsService.Changed += (o, e) => UpdateServices();
            UpdateServices();
        }

        private void UpdateServices()
        {
            _listeners = _extensionsService.GetService<IPilotStorageListener>().ToList();
        }

        void IProjectItemStateListener.FileAdded(Guid id, string path, ProjectFileState state, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            // Skips the path conversion entirely when no extension listens.
            if (!_listeners.Any())
                return;

            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);

            foreach (var l in _listeners)
                l.FileAdded(id, absPath, state, (NotificationTrigger)trigger);
        }

        /// <summary>
        /// Removals carry no file state, so listeners receive only the id, the absolute path and
        /// the trigger.
        /// </summary>
        void IProjectItemStateListener.FileRemoved(Guid id, string path, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (!_listeners.Any())
                return;

            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);

            foreach (var l in _listeners)
                l.FileRemoved(id, absPath, (NotificationTrigger)trigger);
        }

        void IProjectItemStateListener.FileEdited(Guid id, string path, ProjectFileState state, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (!_listeners.Any())
                return;

            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);

            foreach (var l in _listeners)
                l.FileEdited(id, absPath, state, (NotificationTrigger)trigger);
        }

        void IProjectItemStateListener.DirectoryAdded(Guid id, string path, ProjectFileState state, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (!_listeners.Any())
                return;

            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);

            foreach (var l in _listeners)
                l.DirectoryAdded(id, absPath, state, (NotificationTrigger)trigger);
        }

        void IProjectItemStateListener.DirectoryRemoved(Guid id, string path, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (!_listeners.Any())
                return;

            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);
            foreach (var l in _listeners)
                l.DirectoryRemoved(id, absPath, (NotificationTrigger)trigger);
        }

        /// <summary>
        /// State changes pass the new state along. Directory state changes below follow the same
        /// pattern.
        /// </summary>
        void IProjectItemStateListener.FileStateChanged(Guid id, string path, ProjectFileState newState, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (!_listeners.Any())
                return;
            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);
            foreach (var l in _listeners)
                l.FileStateChanged(id, absPath, newState, (NotificationTrigger)trigger);
        }

        void IProjectItemStateListener.DirectoryStateChanged(Guid id, string path, ProjectFileState newState, VirtualFileSystem.ProjectItems.NotificationTrigger trigger, bool shown)
        {
            if (!_listeners.Any())
                return;

            var absPath = PathConverter.GetAbsolutePath(path, _pilotStorageInfo);
            foreach (var l in _listeners)
                l.DirectoryStateChanged(id, absPath, newState, (NotificationTrigger)trigger);
        }

        /// <summary>
        /// Nothing is released here, and the Changed subscription stays attached.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
