/*
 * Decides when the commit action appears and can run for a selection of storage paths, and runs it
 * by handing the path strings to IPilotStorage.CommitEditedFiles. Visibility and enablement test
 * each path's state flags against three fixed arrays. Selections made only of directories follow
 * separate rules. The caption switches to the outdated text when any path carries the Outdated
 * flag. The object-based overloads are always hidden and disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class CommitCommand : IPilotStorageCommand
    {
        /// <summary>
        /// Edited appears in both visible lists but not in EnabledStates, and Preloading appears
        /// only in the folder list.
        /// </summary>
        private static readonly ProjectFileState[] EnabledStates = {ProjectFileState.Loaded, ProjectFileState.Outdated, ProjectFileState.Temp, ProjectFileState.Conflicted };
        private static readonly ProjectFileState[] VisibleStates = { ProjectFileState.Loaded, ProjectFileState.Edited, ProjectFileState.Outdated, ProjectFileState.Temp, ProjectFileState.Conflicted };
        private static readonly ProjectFileState[] FolderVisibleStates = { ProjectFileState.Outdated, ProjectFileState.Edited, ProjectFileState.Conflicted, ProjectFileState.Temp, ProjectFileState.Preloading };

        private readonly IPilotStorage _storage;

        public CommitCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.Commit; }
        }

        public string CommandName
        {
            get { return Welletec.Pilot.Client.PilotStorage.CommandNames.Commit; }
        }

        public Byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths) {
            if (!paths.Any(x => x.State.HasFlag(ProjectFileState.Outdated))) {
                return Resources.CommitCommand;
            }
            return Resources.CommitOutdatedCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            var pathList = paths.ToList();
            // An empty list counts as all directories, because All is true on no elements, and it
            // then yields true. In a mixed selection the stricter file rule below also applies to
            // the directories in it.
            if (pathList.All(p => p.IsDirectory)) {
                return pathList.All(x => EnabledStates.Any(s => x.State.HasFlag(s)));
            }
            // Each path must carry one of EnabledStates and must not carry RegisteredOnly or be
            // read-only; one failing path disables the whole selection.
            return pathList.All(x => EnabledStates.Any(s => x.State.HasFlag(s) && !x.State.HasFlag(ProjectFileState.RegisteredOnly)) && !x.IsReadOnly);
        }

        public bool IsEnabled(IEnumerable<IObject> objects) { return false; }

        public bool IsVisible(IEnumerable<PathInfo> paths) {
            var pathList = paths.ToList();
            // Any selection with at least one file is checked against VisibleStates. Only
            // selections made entirely of directories use FolderVisibleStates.
            if (!pathList.All(p => p.IsDirectory)) {
                return pathList.All(x => VisibleStates.Any(s => x.State.HasFlag(s)));
            }
            return pathList.All(x => FolderVisibleStates.Any(s => x.State.HasFlag(s)));
        }

        public bool IsVisible(IEnumerable<IObject> objects) { return false; }

        public Byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The storage call performs the commit; nothing is sent back to the caller.
            _storage.CommitEditedFiles(paths);
            return null;
        }

        public Byte[] Invoke(IEnumerable<IObject> objects, string extraArgs) { throw new NotSupportedException(); }
    }
}
