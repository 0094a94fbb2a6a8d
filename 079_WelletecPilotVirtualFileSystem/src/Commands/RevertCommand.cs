/*
 * Offers reverting local edits for files and folders. It is visible only when every item is edited
 * or being edited, with an extra lock check for folder-only selections, and on invoke the paths go
 * to storage for reverting. Object selections never see it, and invoking it with objects throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class RevertCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// Only Edited and Editing count here, so an item that is merely Outdated does not get a
        /// revert action.
        /// </summary>
        private static readonly ProjectFileState[] VisibleStates = new[]
        {
            ProjectFileState.Edited,
            ProjectFileState.Editing
        };

        public RevertCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Revert;

        public string CommandName => CommandNames.Revert;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.RevertCommand;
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
            // Any selection that the IsConflictedFolders check flags is hidden before the state
            // checks run.
            if (list.IsConflictedFolders())
                return false;

            // Selections containing a file check only each item's own state, while all-folder
            // selections also require that no child is Locked; for example, an Edited folder
            // containing a locked file is hidden.
            if (!list.All(x => x.IsDirectory))
                return list.All(x => ContainsState(x.State));
            return list.All(x => !x.ChildrenState.HasFlag(ProjectFileState.Locked) && ContainsState(x.State));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.RevertEditedFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }

        private bool ContainsState(ProjectFileState state)
        {
            return VisibleStates.Any(visibleState => state.HasFlag(visibleState));
        }
    }
}
