/*
 * Supplies a caption-only menu entry that shows the selected item's state in square brackets, for
 * example the loaded-state text wrapped as "[...]" for a loaded file. It cannot be run: both
 * IsEnabled overloads return false, both Invoke overloads throw NotSupportedException, and its
 * CommandId is Guid.Empty. The caption comes from the first path's state alone, mapped through
 * ConvertStateToCaption. Conflicted folder selections get a resolve-conflict text instead.
 * IsVisible limits the entry to a single file or to an all-folder selection whose first item is
 * conflicted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class DescriptionNonInteractive : IPilotStorageCommand
    {
        public Guid CommandId
        {
            get { return Guid.Empty; }
        }

        public string CommandName
        {
            get { return CommandNames.DescriptionNonInteractive; }
        }

        public Byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            var pathList = paths.ToList();
            // Only the first path's state is read; First throws InvalidOperationException when the
            // sequence is empty.
            var state = pathList.Select(x => x.State).First();
            // The conflict caption needs every selected path to be a directory and the first one
            // to be conflicted. A conflicted file falls through to the state text.
            if (pathList.All(p => p.IsDirectory)
                && state.HasFlag(ProjectFileState.Conflicted))
            {
                return string.Format("[{0}]", Properties.Resources.ResolveConflict);
            }
            string text = ConvertStateToCaption(state);
            return string.Format("[{0}]", text);
        }

        /// <summary>
        /// The checks run in a fixed order and the first matching flag wins, so a state holding
        /// both Loaded and Outdated gets the loaded text. A state that matches none of them gives
        /// an empty string, which GetCaption shows as "[]".
        /// </summary>
        private string ConvertStateToCaption(ProjectFileState state)
        {
            if (state.HasFlag(ProjectFileState.Loaded))
            {
                return Properties.Resources.StateLoaded;
            }
            if (state.HasFlag(ProjectFileState.Edited))
            {
                return Properties.Resources.StateEdited;
            }
            if (state.HasFlag(ProjectFileState.Outdated))
            {
                return Properties.Resources.StateOutdated;
            }
            if (state.HasFlag(ProjectFileState.Uploading))
            {
                return Properties.Resources.StateUploading;
            }
            if (state.HasFlag(ProjectFileState.Aborted))
            {
                return Properties.Resources.StateAborted;
            }
            if (state.HasFlag(ProjectFileState.Default))
            {
                return Properties.Resources.StateNone;
            }
            if (state.HasFlag(ProjectFileState.Temp))
            {
                return Properties.Resources.StateTemp;
            }
            if (state.HasFlag(ProjectFileState.Preloading))
            {
                return Properties.Resources.StateDownloading;
            }
            if (state.HasFlag(ProjectFileState.Conflicted))
            {
                return Properties.Resources.StateConflicted;
            }
            return string.Empty;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathList = paths.ToList();
            var pathInfo = pathList.FirstOrDefault();
            // This matches the conflicted-folder case in GetCaption, so the resolve-conflict
            // caption is visible only under the same conditions that produce it.
            if (pathInfo != null && pathList.All(p => p.IsDirectory)
                && pathInfo.State.HasFlag(ProjectFileState.Conflicted))
            {
                return true;
            }

            // Otherwise exactly one path is allowed and it must be a file. An empty list gives
            // false here because pathInfo is null.
            return pathList.Count() == 1 && pathInfo != null && !pathInfo.IsDirectory;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            var list = objects.ToList();
            // For objects, the entry is visible only for a single non-null object that is neither
            // a project file nor a project folder.
            return list.Count() == 1 && list.First() != null &&
                   !list.First().IsProjectFile() && !list.First().IsProjectFolder();
        }

        public Byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            throw new NotSupportedException();
        }

        public Byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
