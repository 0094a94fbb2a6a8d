using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    /// <summary>
    /// Discards local changes; shown only when every path carries at least one of the Edited,
    /// Outdated and Conflict flags.
    /// </summary>
    internal class DiscardCommand : IPilotStorageCommand
    {
        private static readonly ProjectFileState[] VisibleStates = { ProjectFileState.Edited, ProjectFileState.Outdated, ProjectFileState.Conflicted };

        private readonly IPilotStorage _storage;

        public DiscardCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Discard;

        public string CommandName => CommandNames.Discard;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.DiscardCommand;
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
            // Any one of these flags on each path shows the item; an empty selection shows it.
            return paths.All(x => VisibleStates.Any(s => x.State.HasFlag(s)));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.DiscardFiles(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
