/*
 * Handles unlocking of locked storage items, either by path strings or by objects, but only while
 * the client is online. The constructor gets a connection listener from the context once the
 * context is initialized, either at once or on its Initialized event. Until then
 * _connectionListner stays null, and every enablement check and invocation treats the client as
 * offline. Enablement also needs access rights from the storage, and visibility needs an existing
 * lock. The caption names whose lock is released. Both Invoke overloads pass their input to
 * IPilotStorage.UnlockFiles and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class UnlockCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _pilotStorage;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Assigned only in OnContextInitialized, which can run after construction from the event
        /// handler, so it cannot be readonly.
        /// </summary>
        private IConnectionListener _connectionListner;

        public UnlockCommand(IPilotStorage pilotStorage, IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _pilotStorage = pilotStorage;
            _context = context;
            this._dispatcher = dispatcher;

            // An already initialized context gets its listener at once; otherwise the fetch waits
            // for the Initialized event.
            if (_context.IsInitialized)
            {
                OnContextInitialized();
            }
            else
            {
                _context.Initialized += (s, a) => OnContextInitialized();
            }
        }

        private void OnContextInitialized()
        {
            _connectionListner = _context.GetConnectionListener(_dispatcher);
        }

        public Guid CommandId
        {
            get { return CommandIds.Unlock; }
        }

        public string CommandName
        {
            get { return Welletec.Pilot.Client.PilotStorage.CommandNames.Unlock; }
        }

        public Byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            var list = paths.ToList();
            // An empty list passes All, so it takes this branch and gets the plain unlock text.
            // The Edited test uses equality, so only a state that is exactly Edited selects the
            // unlock-and-send text.
            if (list.All(x => x.LockInfo.IsLockedMyself))
            {
                if (list.Any(x => x.State == ProjectFileState.Edited))
                {
                    return Resources.UnlockAndSendCommand;
                }

                return Resources.UnlockCommand;
            }

            if (list.Count == 0)
            {
                return Resources.UnlockCommand;
            }

            // selfName holds the lock owner name of the first path. If every path has that same
            // owner, the caption inserts the name; mixed owners give the generic unlock-all text.
            var selfName = list.First().LockInfo.PersonActualName;
            if (list.All(x => x.LockInfo.PersonActualName == selfName))
            {
                return string.Format(Resources.UnlockOtherCommand, selfName);
            }

            return Resources.UnlockAllCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // An offline or not yet initialized listener disables the command before any access
            // lookups.
            if (_connectionListner == null || !_connectionListner.IsOnline)
            {
                return false;
            }

            foreach (var path in paths)
            {
                // Each path is made absolute before the access query. The first path missing any
                // of Read, Edit or Remove disables the whole selection, and an empty selection is
                // enabled when online.
                var target = path.Path.GetAbsolutePath(_pilotStorage);
                var access = _pilotStorage.GetObjectAccess(target);
                if (!(access.HasFlag(AccessLevel.Read) &&
                      access.HasFlag(AccessLevel.Edit) &&
                      access.HasFlag(AccessLevel.Remove)))
                {
                    // нет прав для работы с объектом
                    return false;
                }
            }
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
            {
                return false;
            }

            var list = objects.ToList();
            // Object selections need only Edit access, unlike path selections, which need Read,
            // Edit and Remove.
            if (list.Select(info => _pilotStorage.GetObjectAccess(info)).Any(access => !access.HasFlag(AccessLevel.Edit)))
            {
                // нет прав для работы с объектом
                return false;
            }
            // In addition, GetStoragePath must return null for every object's Id; one object with
            // a storage path disables the selection.
            return list.All(x => _pilotStorage.GetStoragePath(x.Id) == null);
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Every path must be locked in some way, be a file rather than a folder, and not be
            // conflicted.
            return paths.All(x => x.LockInfo.State != LockState.None && !x.IsDirectory &&
                                  !x.State.HasFlag(ProjectFileState.Conflicted));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            // For objects, only the lock state matters: every object's lock state must be
            // something other than none.
            return objects.All(x => !x.StateInfo.IsLockStateNone());
        }

        public Byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // When offline the call does nothing and returns null, the same value returned after
            // an unlock.
            if (_connectionListner == null || !_connectionListner.IsOnline)
            {
                return null;
            }

            _pilotStorage.UnlockFiles(paths);
            return null;
        }

        public Byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            // The object overload follows the same online check before handing the objects to
            // UnlockFiles.
            if (_connectionListner == null || !_connectionListner.IsOnline)
            {
                return null;
            }

            _pilotStorage.UnlockFiles(objects);
            return null;
        }
    }
}
