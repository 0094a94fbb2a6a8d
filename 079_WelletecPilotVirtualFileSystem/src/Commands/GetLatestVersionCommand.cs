/*
 * Decides when a "get latest version" action is shown for virtual-drive files and folders and,
 * when run, passes the selected paths to the storage layer. Visibility depends on each item's own
 * state flags and its children's state flags, with extra exclusions when the selection holds only
 * folders. Object selections never see the action and invoking it with objects throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class GetLatestVersionCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// An item qualifies if either its own state or its children's state has any one of these
        /// flags set.
        /// </summary>
        private static readonly ProjectFileState[] VisibleStates = new[]
        {
            ProjectFileState.Edited,
            ProjectFileState.Editing,
            ProjectFileState.Outdated
        };

        public GetLatestVersionCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.GetLatestVersion;

        public string CommandName => CommandNames.GetLatestVersion;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // An all-folder selection gets the folder caption, and any file in the selection
            // switches to the file caption; an empty selection also gets the folder caption,
            // because All is true on an empty sequence.
            return paths.All(p => p.IsDirectory)
                ? Resources.GetFolderLatestVersionCommand
                : Resources.GetLatestVersionCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false; 
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var list = paths.ToList();
            // Only all-folder selections are hidden when a folder is conflicted or has a child
            // being edited; mixed selections skip both checks.
            if (list.All(p => p.IsDirectory))
            {
                if (list.Any(p => p.State.HasFlag(ProjectFileState.Conflicted)))
                    return false;

                if (list.Any(p => p.ChildrenState.HasFlag(ProjectFileState.Editing)))
                    return false;
            }

            // For example, a file whose State is Outdated qualifies, while a file that is only
            // Conflicted does not; an empty list passes every check and is reported visible.
            return list.All(x => ContainsState(x.State) || ContainsState(x.ChildrenState));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.GetLatestVersion(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }

        private bool ContainsState(ProjectFileState state)
        {
            // Each flag is tested on its own with HasFlag, so a combined state such as Edited plus
            // Locked still matches.
            return VisibleStates.Any(visibleState => state.HasFlag(visibleState));
        }
    }
}
