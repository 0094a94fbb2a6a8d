/*
 * Implements a storage command that downloads server-side changes for the selected paths. The
 * command stays hidden unless every selected item, or that item's children, carries one of the
 * flags in VisibleStates. It is greyed unless each item carries one of the flags in EnabledStates.
 * The object-based overloads report it as neither visible nor enabled and throw on invoke. Invoke
 * hands the raw path strings straight to the storage's DownloadFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class DownloadCommand : IPilotStorageCommand
    {
        /// <summary>
        /// These are the VisibleStates flags without Original. An item that is only Original
        /// therefore shows the command but leaves it disabled.
        /// </summary>
        private static readonly ProjectFileState[] EnabledStates =
            new[] { ProjectFileState.Error, ProjectFileState.ServerNew, ProjectFileState.Conflicts, ProjectFileState.ServerModified };

        private static readonly ProjectFileState[] VisibleStates =
            new[] { ProjectFileState.Error, ProjectFileState.ServerNew, ProjectFileState.Conflicts, ProjectFileState.ServerModified, ProjectFileState.Original};

        private readonly IPilotStorage _storage;

        public DownloadCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Download;

        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.Download;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.DownloadCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // An item qualifies through its own state or its children's state. An empty selection
            // makes All return true, so the command is enabled.
            return paths.All(x => ContainsState(EnabledStates, x.State) || ContainsState(EnabledStates, x.ChildrenState));
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // For a selection made only of folders, a PropertiesChanges flag in any folder's
            // children state hides the command, even when other flags would show it.
            if (pathInfos.All(p => p.IsDirectory))
            {
                if (pathInfos.Any(p => p.ChildrenState.HasFlag(ProjectFileState.PropertiesChanges)))
                {
                    return false;
                }
            }
            // A mixed or non-folder selection skips the folder rule and goes straight to this
            // state test.
            return pathInfos.All(x => ContainsState(VisibleStates, x.State) || ContainsState(VisibleStates, x.ChildrenState));
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<Guid> paths)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.DownloadFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This matches when state holds all bits of at least one listed flag, so a combined state
        /// such as Conflicts plus ServerModified still matches.
        /// </summary>
        private bool ContainsState(ProjectFileState[] states, ProjectFileState state)
        {
            return states.Any(s => state.HasFlag(s));
        }
    }
}
