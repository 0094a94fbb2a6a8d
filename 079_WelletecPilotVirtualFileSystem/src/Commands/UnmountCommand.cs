/*
 * Unmounts selected drive paths through IPilotStorage.Unmount. Visibility requires no conflicted
 * folders and every entry reporting IsUnmountable. Enablement requires every entry to carry at
 * least one flag from EnabledStates. The object overloads are hidden and disabled, and Invoke on
 * objects throws NotSupportedException.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class UnmountCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// Any one of these flags is enough. For example, an entry that is only Signed enables the
        /// command, while an entry with none of the three disables it for the whole selection.
        /// </summary>
        private static readonly ProjectFileState[] EnabledStates = 
        { 
                ProjectFileState.Modified, 
                ProjectFileState.Mounted, 
                ProjectFileState.Signed
        };
        public UnmountCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Unmount;

        public string CommandName => CommandNames.Unmount;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.UnmountCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // An empty selection is enabled, because All returns true when there are no entries.
            return paths.All(x => EnabledStates.Any(s => x.State.HasFlag(s)));
        }

        public bool IsEnabled(IEnumerable<IObject> objects) => false;

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();

            if (pathInfos.IsConflictedFolders())
                return false;

            return pathInfos.All(x => x.IsUnmountable);
        }

        public bool IsVisible(IEnumerable<IObject> objects) => false;
        
        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Unmount(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
