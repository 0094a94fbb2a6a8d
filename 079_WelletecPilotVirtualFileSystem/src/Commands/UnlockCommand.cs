/*
 * Releases locks on selected drive files or repository objects through IPilotStorage.UnlockFiles,
 * but only while a connection listener exists and reports online. The listener comes from the
 * context once the context is initialized, either during construction or later from its
 * Initialized event. Until then the command is disabled and Invoke does nothing. The caption
 * depends on who holds the locks and on whether any file locked by this user is modified.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class UnlockCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _pilotStorage;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// This stays null until the context initializes, and every check below treats null as
        /// offline.
        /// </summary>
        private IConnectionListener _connectionListner;

        public UnlockCommand(IPilotStorage pilotStorage, IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _pilotStorage = pilotStorage;
            _context = context;
            _dispatcher = dispatcher;

            if (_context.IsInitialized)
            {
                OnContextInitialized();
                return;
            }
            _context.Initialized += (s, a) => OnContextInitialized();
        }
        
        private void OnContextInitialized()
        {
            _connectionListner = _context.GetConnectionListener(_dispatcher);
        }

        public System.Guid CommandId => CommandIds.Unlock;

        public string CommandName => CommandNames.Unlock;

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            var pi = paths.ToList();
            // When this user holds every lock, the caption is UnlockAndSendCommand if any entry's
            // state equals Modified exactly, and UnlockCommand otherwise. An entry with Modified
            // combined with another flag does not count. An empty list also lands here, because
            // All is true for it.
            if (pi.All(x => x.LockInfo.IsLockedMyself))
            {
                if (pi.Any(x => x.State == ProjectFileState.Modified))
                    return Resources.UnlockAndSendCommand;
                return Resources.UnlockCommand;
            }
            if (pi.Count == 0)
                return Resources.UnlockCommand;

            // For locks held by others, if every entry shares the first entry's holder name, for
            // example two files locked by the same person, the caption names that person. Mixed
            // holders give UnlockAllCommand.
            var name = pi.First().LockInfo.PersonActualName;
            if (pi.All(x => x.LockInfo.PersonActualName == name))
                return string.Format(Resources.UnlockOtherCommand, name);
            return Resources.UnlockAllCommand;
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return false;
            foreach (var path in paths)
            {
                var objectFullPath = PathConverter.GetAbsolutePath(path.Path, _pilotStorage);
                var objectAccess = _pilotStorage.GetObjectAccess(objectFullPath);
                // HasFlag passes only when the access value has every bit of the cast mask set.
                // One path missing any of those bits disables the command.
                if (!objectAccess.HasFlag((AccessLevel)199))
                    return false;
            }
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            if (_connectionListner == null || !_connectionListner.IsOnline)
                return false;

            var iobjects = objects.ToList();
            // Objects need Edit and must have no local storage path; an object present on
            // the drive disables the command.
            if (iobjects.Select(info => _pilotStorage.GetObjectAccess(info)).Any(access => !access.HasFlag(AccessLevel.Edit)))
                return false;
            return iobjects.All(x => _pilotStorage.GetStoragePath(x.Id) == null);
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Visible only when every entry is a file that has a lock state other than None and
            // lacks the Mounted flag.
            return paths.All(x => x.LockInfo.State != LockState.None && !x.IsDirectory && !x.State.HasFlag(ProjectFileState.Mounted));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return objects.All(x => !x.StateInfo.IsLockStateNone());
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // Connectivity is checked again at invocation, so a call made after going offline is
            // skipped without notice.
            if (_connectionListner != null && _connectionListner.IsOnline)
                _pilotStorage.UnlockFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            if (_connectionListner != null && _connectionListner.IsOnline)
                _pilotStorage.UnlockFiles(objects);
            return null;
        }
    }
}
