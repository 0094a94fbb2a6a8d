/*
 * Menu command that locks files through IPilotStorage.LockFiles. It depends on a connection
 * listener that is only obtained once the context is initialized. Until then, and whenever the
 * listener reports offline, both IsEnabled overloads return false and both Invoke overloads do
 * nothing. Visibility does not need a connection. Paths and objects get parallel access checks,
 * but only the path overloads also look at outdated, directory, conflict and download state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class LockCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _pilotStorage;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Not readonly because OnContextInitialized fills it later; null means the context has not
        /// been initialized yet.
        /// </summary>
        private IConnectionListener _connectionListner;

        public LockCommand(IPilotStorage pilotStorage, IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _pilotStorage = pilotStorage;
            _context = context;
            _dispatcher = dispatcher;
            // If the context is already initialized, the listener is fetched now; otherwise it is
            // fetched on the Initialized event, so early IsEnabled calls may still see null.
            if (_context.IsInitialized)
                OnContextInitialized();
            else
                _context.Initialized += (s, a) => OnContextInitialized();
        }

        private void OnContextInitialized()
        {
            _connectionListner = _context.GetConnectionListener(_dispatcher);
        }

        public Guid CommandId
        {
            get { return CommandIds.Lock; }
        }

        public string CommandName
        {
            get { return CommandNames.Lock; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.LockCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return false;

            // The sequence is materialized because it is walked twice, once by the access loop and
            // once by the outdated check.
            var pathsList = paths.ToList();

            // Every path needs Edit access, and the first path without it returns false before
            // later paths are queried. When online, an empty selection passes both checks and is
            // enabled.
            foreach (var pathInfo in pathsList)
            {
                var path = PathConverter.GetAbsolutePath(pathInfo.Path, _pilotStorage);
                var currentAccess = _pilotStorage.GetObjectAccess(path);
                if (!currentAccess.HasFlag(AccessLevel.Edit))
                    return false;
            }
            return pathsList.All(x => !x.State.HasFlag(ProjectFileState.Outdated));
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return false;

            foreach (var o in objects.ToList())
            {
                var currentAccess = _pilotStorage.GetObjectAccess(o);
                if (!currentAccess.HasFlag(AccessLevel.Edit))
                    return false;
            }
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Shown only when every item is unlocked, is a file, and is neither conflict-outdated
            // nor downloading. An outdated file stays visible but is disabled by IsEnabled.
            return paths.All(x => x.LockInfo.State == LockState.None && !x.IsDirectory && !x.State.HasFlag(ProjectFileState.ConflictOutdated) && !x.State.HasFlag(ProjectFileState.Downloading));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return objects.All(x => x.StateInfo.IsLockStateNone());
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return null;

            _pilotStorage.LockFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return null;

            _pilotStorage.LockFiles(objects);
            return null;
        }
    }
}
