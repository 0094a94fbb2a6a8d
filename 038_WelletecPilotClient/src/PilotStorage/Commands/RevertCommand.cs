/*
 * Offers a revert action on the file-path overloads only, and is shown when every selected path is
 * in an edit, for-edit or imported state. When the selection is all folders, it is also hidden if
 * any folder has removed children. The object overloads are never visible or enabled, and invoking
 * them throws. Invoking with paths hands them straight to the storage's RevertEditedFiles.
 */
using System;
using Welletec.Pilot.Client.PilotStorage;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore.Objects;
using Welletec.Pilot.Client.Shell.PilotStorage;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class RevertCommand : IPilotStorageCommand
    {
        /// <summary>
        /// A path qualifies if its state has any one of these flags set. ContainsState checks them
        /// with HasFlag.
        /// </summary>
        private static readonly ProjectFileState[] VisibleStates = new[] {ProjectFileState.Edit, ProjectFileState.ForEdit, ProjectFileState.Imported};
        private readonly IPilotStorage _storage;

        public RevertCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.Revert; }
        }

        public string CommandName
        {
            get { return CommandNames.Revert; }
        }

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
            var pathsList = paths.ToList();
            if (pathsList.IsConflictedFolders())
            {
                return false;
            }

            // If at least one path is a file, only the states are checked, so folders in a mixed
            // selection skip the removed-children test. For example, a file in Edit plus a folder
            // in Edit whose children include Removed still shows the command.
            if (!pathsList.All(x => x.IsDirectory))
            {
                return pathsList.All(x => ContainsState(x.State));
            }

            // Reached only when every path is a directory. Each one must have no Removed flag in
            // its ChildrenState and must carry a qualifying state itself.
            return pathsList.All(x => !x.ChildrenState.HasFlag(ProjectFileState.Removed) && ContainsState(x.State));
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
