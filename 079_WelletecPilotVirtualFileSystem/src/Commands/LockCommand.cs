/*
 * Offers a lock action for virtual-drive files and for objects, gated on the client being online
 * and on the user having edit access. The connection listener is fetched from the context once the
 * context is initialized, either in the constructor or later from the Initialized event. Until
 * then it stays null, so every online check fails, the command reports disabled and Invoke does
 * nothing. Path and object overloads share the online and access checks, while visibility looks at
 * lock state and item state flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class LockCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _pilotStorage;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Stays null until context initialization; every online check treats null the same as
        /// offline.
        /// </summary>
        private IConnectionListener _connectionListner;

        public LockCommand(IPilotStorage pilotStorage, IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _pilotStorage = pilotStorage;
            _context = context;
            _dispatcher = dispatcher;

            // Handles both construction orders: an already-initialized context yields the listener
            // at once, otherwise it is fetched when Initialized is raised.
            if (_context.IsInitialized)
                OnContextInitialized();
            else
                _context.Initialized += (s, a) =>
                {
                    OnContextInitialized();
                };
        }

        private void OnContextInitialized()
        {
            _connectionListner = _context.GetConnectionListener(_dispatcher);
        }

        public Guid CommandId => CommandIds.Lock;

        public string CommandName => CommandNames.Lock;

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

            List<PathInfo> members = paths.ToList();

            // Every selected path is converted and checked for edit access; one item without Edit
            // disables the whole selection, and an empty selection goes straight to the final
            // check, which then returns true.
            foreach (var item in members)
            {
                var oid = PathConverter.GetAbsolutePath(item.Path, _pilotStorage);
                var access = _pilotStorage.GetObjectAccess(oid);
                if (!access.HasFlag(AccessLevel.Edit))
                    return false;
            }

            // Any item already in the Locked state disables the command for the whole selection.
            return members.All(x => !x.State.HasFlag(ProjectFileState.Locked));
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return false;

            var items = objects.ToList();

            // Unlike the path overload, objects are checked only for edit access, not lock state;
            // an empty list returns true.
            foreach (var item in items)
            {
                var access = _pilotStorage.GetObjectAccess(item);
                if (!access.HasFlag(AccessLevel.Edit))
                    return false;
            }
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Only unlocked files that are neither conflicted nor errored qualify, so a single
            // folder in the selection hides the command.
            return paths.All(
                x => x.LockInfo.State == LockState.None && !x.IsDirectory
                     && !x.State.HasFlag(ProjectFileState.Conflicted)
                     && !x.State.HasFlag(ProjectFileState.Errored));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return objects.All(x => x.StateInfo.IsLockStateNone());
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // Offline or not yet initialized, both Invoke overloads return null without locking
            // anything.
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
