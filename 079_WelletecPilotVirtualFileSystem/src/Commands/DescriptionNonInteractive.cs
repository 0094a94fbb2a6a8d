/*
 * Shows a read-only menu line that describes the selection's file state in brackets. The caption
 * comes from the first path's state flags, and a folder conflict is shown as a resolve-conflict
 * hint instead. The item is never enabled, and both Invoke overloads throw NotSupportedException,
 * so it only displays information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class DescriptionNonInteractive : IPilotStorageCommand
    {
        public Guid CommandId => CommandIds.DescriptionNonInteractive;

        public string CommandName => CommandNames.DescriptionNonInteractive;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // Only the first path's state is used. First throws InvalidOperationException on an
            // empty selection, so at least one path must be passed.
            var state = pathInfos.Select(x => x.State).First();
            // An all-directory selection whose first entry is Conflicted gets the resolve-conflict
            // text instead of the plain state name.
            if (pathInfos.All(p => p.IsDirectory) && state.HasFlag(ProjectFileState.Conflicted))
            {
                return $"[{Resources.ResolveConflict}]";
            }
            var stateCaption = ConvertStateToCaption(state);
            return $"[{stateCaption}]";
        }

        /// <summary>
        /// Flags are tested in a fixed order and the first match wins. For example, Edited|Outdated
        /// yields StateEdited because Edited is tested before Outdated, and any state containing
        /// Loaded yields StateLoaded.
        /// </summary>
        private string ConvertStateToCaption(ProjectFileState state)
        {
            if (state.HasFlag(ProjectFileState.Loaded))
            {
                return Resources.StateLoaded;
            }

            if (state.HasFlag(ProjectFileState.Edited))
            {
                return Resources.StateEdited;
            }

            if (state.HasFlag(ProjectFileState.Outdated))
            {
                return Resources.StateOutdated;
            }

            if (state.HasFlag(ProjectFileState.Uploading))
            {
                return Resources.StateUploading;
            }

            if (state.HasFlag(ProjectFileState.Aborted))
            {
                return Resources.StateAborted;
            }

            if (state.HasFlag(ProjectFileState.None))
            {
                return Resources.StateNone;
            }

            // The New flag is shown with the StateTemp text.
            if (state.HasFlag(ProjectFileState.New))
            {
                return Resources.StateTemp;
            }

            if (state.HasFlag(ProjectFileState.Downloading))
            {
                return Resources.StateDownloading;
            }

            if (state.HasFlag(ProjectFileState.Conflicted))
            {
                return Resources.StateConflicted;
            }

            // No listed flag matched, so the caption becomes empty brackets.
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
            var pathInfos = paths.ToList();
            var pathInfo = pathInfos.FirstOrDefault();
            if (pathInfo != null)
            {
                // This mirrors GetCaption: conflicted all-directory selections show the item
                // whatever their count.
                if (pathInfos.All(p => p.IsDirectory) && pathInfo.State.HasFlag(ProjectFileState.Conflicted))
                {
                    return true;
                }
            }
            // Otherwise it shows only for exactly one non-directory path, so an empty or
            // multi-item selection hides it.
            return pathInfos.Count() == 1 && pathInfo != null && !pathInfo.IsDirectory;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            var objectsList = objects.ToList();
            // Shows only for a single non-null object that is neither a project file nor a project
            // folder.
            return objectsList.Count() == 1 && objectsList.First() != null && !objectsList.First().IsProjectFile()
                   && !objectsList.First().IsProjectFolder();
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            throw new NotSupportedException();
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
