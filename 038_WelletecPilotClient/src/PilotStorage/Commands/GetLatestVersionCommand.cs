/*
 * Offers a "get latest version" action for the selected paths. It is visible only when each item,
 * or its children, shows one of the flags in VisibleStates, and it is always enabled once visible.
 * Selections made only of folders face extra rules: a ServerDeleted folder, or a folder whose
 * children have PropertiesChanges, hides the command. The caption switches between folder and file
 * wording. Invoke passes the paths to the storage's GetLatestVersion. The object overloads are
 * hidden and disabled, and they throw on invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class GetLatestVersionCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        private static readonly ProjectFileState[] VisibleStates = 
            new[] { ProjectFileState.Error, ProjectFileState.ServerNew, ProjectFileState.Conflicts, ProjectFileState.ServerModified };

        public GetLatestVersionCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.GetLatestVersion;
        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.GetLatestVersion;
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // Folder wording is used only when every item is a directory; an empty selection also
            // gets it, because All is true on an empty sequence.
            return paths.All(p => p.IsDirectory) ? Client.Properties.Resources.GetFolderLatestVersionCommand : Client.Properties.Resources.GetLatestVersionCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // These extra rules apply only when the whole selection is folders; a mixed selection
            // goes straight to the state test.
            if (pathInfos.All(p => p.IsDirectory))
            {
                // A folder flagged ServerDeleted hides the command regardless of any other flags
                // it carries.
                if (pathInfos.Any(p => p.State.HasFlag(ProjectFileState.ServerDeleted)))
                {
                    return false;
                }
                if (pathInfos.Any(p => p.ChildrenState.HasFlag(ProjectFileState.PropertiesChanges)))
                {
                    return false;
                }
            }
            // Each item must match through its own state or through its children's state.
            return pathInfos.All(x => ContainsState(x.State) || ContainsState(x.ChildrenState));
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.GetLatestVersion(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This is true when state contains all bits of any VisibleStates entry.
        /// </summary>
        private bool ContainsState(ProjectFileState state)
        {
            return VisibleStates.Any(visibleState => state.HasFlag(visibleState));
        }
    }
}
