/*
 * Unmounts the selected paths through the storage. The command is visible when the selection is
 * not conflicted folders and every item is mountable. It is enabled only when no item carries any
 * of the pending-change flags in EnabledStates. The list therefore works as a blocklist, despite
 * its name. The object overloads are hidden and disabled, and they throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class UnmountCommand : IPilotStorageCommand
    {
        /// <summary>
        /// Any of these pending-change flags keeps the command greyed; only an item with none of
        /// them, for example a fully synced one, can be unmounted.
        /// </summary>
        private static readonly ProjectFileState[] EnabledStates =
            new[]
            {
                ProjectFileState.ClientNew, ProjectFileState.ClientModified, ProjectFileState.ServerNew, ProjectFileState.ServerModified, ProjectFileState.Conflicts,
                ProjectFileState.ServerDeleted
            };

        private readonly IPilotStorage _storage;

        public UnmountCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Unmount;

        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.Unmount;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.UnmountCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Only each item's own State is tested, not ChildrenState. One ClientModified item
            // greys the whole selection, while an empty selection is enabled.
            return paths.All(x => !EnabledStates.Any(s => x.State.HasFlag(s)));
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            if (pathInfos.IsConflictedFolders())
            {
                return false;
            }
            // Any item whose IsMountable is false hides the command for the whole selection.
            return pathInfos.All(x => x.IsMountable);
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The path strings are forwarded unchanged to the storage.
            _storage.Unmount(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
