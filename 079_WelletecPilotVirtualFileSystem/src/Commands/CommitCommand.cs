/*
 * Commits edited files in the virtual drive by passing the selected path strings to the storage.
 * Visibility and enablement come from ProjectFileState flags on each PathInfo. A selection made up
 * only of directories is judged by its own flag sets, and any selection that includes a file is
 * judged by the stricter file rules. The IObject overloads always return false, and the object
 * Invoke throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class CommitCommand : IPilotStorageCommand
    {
        /// <summary>
        /// A path qualifies when its state carries any one of these flags; HasFlag means a combined
        /// state also matches.
        /// </summary>
        private static readonly ProjectFileState[] EnabledStates =
        {
            ProjectFileState.Edited,
            ProjectFileState.Loaded,
            ProjectFileState.None,
            ProjectFileState.Outdated
        };

        /// <summary>
        /// Adds Conflicted, so a conflicted file shows the item but it stays disabled. Conflicted
        /// is absent from EnabledStates.
        /// </summary>
        private static readonly ProjectFileState[] VisibleStates = EnabledStates.Concat(new[] { ProjectFileState.Conflicted }).ToArray();

        /// <summary>
        /// Adds Downloading on top of the visible states, so a folder that is still downloading
        /// keeps the item visible.
        /// </summary>
        private static readonly ProjectFileState[] FolderVisibleStates = {
            ProjectFileState.Edited,
            ProjectFileState.Loaded,
            ProjectFileState.None,
            ProjectFileState.Outdated,
            ProjectFileState.Conflicted,
            ProjectFileState.Downloading
        };

        private readonly IPilotStorage _storage;

        public CommitCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Commit;

        public string CommandName => CommandNames.Commit;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // If any path carries Outdated, the caption switches to the outdated wording even when
            // the other paths are only Edited.
            var hasOutdated = paths.Any(x => x.State.HasFlag(ProjectFileState.Outdated));
            return hasOutdated ? Resources.CommitOutdatedCommand : Resources.CommitCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // For an all-directory selection only the state flags count, so folders ignore
            // read-only and Ignored. An empty list also reaches this branch and is enabled,
            // because All is true on an empty list.
            if (pathInfos.All(p => p.IsDirectory))
            {
                return pathInfos.All(x => EnabledStates.Any(s => x.State.HasFlag(s)));
            }
            // For mixed or file selections, every path must have an enabled flag, must not carry
            // Ignored and must not be read-only. For example, an Edited file that is read-only
            // disables the item for the whole selection.
            return pathInfos.All(x => EnabledStates.Any(s => x.State.HasFlag(s) && !x.State.HasFlag(ProjectFileState.Ignored))
                                      && !x.IsReadOnly);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // If even one file is present, the file set is used, which lacks Downloading.
            if (!pathInfos.All(x => x.IsDirectory))
            {
                return pathInfos.All(x => VisibleStates.Any(s => x.State.HasFlag(s)));
            }
            return pathInfos.All(x => FolderVisibleStates.Any(s => x.State.HasFlag(s)));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The raw path strings go straight to storage, and this overload does not check
            // visibility or enablement again.
            _storage.CommitEditedFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
