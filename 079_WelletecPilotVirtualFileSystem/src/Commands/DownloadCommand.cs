/*
 * Downloads files for the selected virtual paths through storage. Each path qualifies when either
 * its own state or its ChildrenState carries one of the listed flags, so a folder can qualify
 * through its children. An all-directory selection is hidden while any child is uploading. The
 * IObject and Guid checks always return false, and the object Invoke throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class DownloadCommand : IPilotStorageCommand
    {
        private static readonly ProjectFileState[] EnabledStates =
        {
            ProjectFileState.None,
            ProjectFileState.Loaded,
            ProjectFileState.Outdated,
            ProjectFileState.Aborted
        };

        /// <summary>
        /// This is the same array instance as EnabledStates, so changing one set changes both.
        /// </summary>
        private static readonly ProjectFileState[] VisibleStates = EnabledStates;

        private readonly IPilotStorage _storage;

        public DownloadCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Download;

        public string CommandName => CommandNames.Download;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.DownloadCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Either state qualifies the path. For example, a folder whose own state has none of
            // these flags but whose children are Outdated still enables the item.
            return paths.All(x => ContainsState(EnabledStates, x.State)
                                  || ContainsState(EnabledStates, x.ChildrenState));
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            if (pathInfos.All(p => p.IsDirectory))
            {
                // The uploading check applies only when every path is a directory. A mixed
                // selection skips it and goes straight to the flag test.
                if (pathInfos.Any(p => p.ChildrenState.HasFlag(ProjectFileState.Uploading)))
                {
                    return false;
                }
            }
            // This uses the same own-or-children rule as IsEnabled.
            return pathInfos.All(x => ContainsState(VisibleStates, x.State) || ContainsState(VisibleStates,x.ChildrenState));

        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        /// <summary>
        /// The Guid-based check always hides the item.
        /// </summary>
        public bool IsVisible(IEnumerable<Guid> paths)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.DownloadFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The check passes if the state carries any single flag from the set, even as part of a
        /// combined value.
        /// </summary>
        private bool ContainsState(ProjectFileState[] states, ProjectFileState state)
        {
            return states.Any(s => state.HasFlag(s));
        }
    }
}
