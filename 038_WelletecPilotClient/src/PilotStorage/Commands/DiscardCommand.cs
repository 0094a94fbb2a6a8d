/*
 * Offers discarding local changes for storage paths. It is visible when every path carries one of
 * the listed states and is always enabled for paths. It runs by passing the path strings to
 * IPilotStorage.DiscardFiles. Object selections are never shown or enabled, and invoking with
 * objects throws NotSupportedException.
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
    internal class DiscardCommand : IPilotStorageCommand
    {
        /// <summary>
        /// IsVisible requires at least one of these flags.
        /// </summary>
        private static readonly ProjectFileState[] VisibleStates = { ProjectFileState.Loaded, ProjectFileState.Edited, ProjectFileState.Aborted, ProjectFileState.Conflicted };

        private readonly IPilotStorage _storage;

        public DiscardCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.Discard; }
        }

        public string CommandName
        {
            get { return Welletec.Pilot.Client.PilotStorage.CommandNames.Discard; }
        }

        public Byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths) {
            return Resources.DiscardCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects) { return false; }

        public bool IsVisible(IEnumerable<PathInfo> paths) {
            // All is true on an empty sequence, so an empty selection counts as visible. A single
            // path without any listed flag hides the command for the whole selection.
            return paths.All(x => VisibleStates.Any(s => x.State.HasFlag(s)));
        }

        public bool IsVisible(IEnumerable<IObject> objects) { return false; }

        public Byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The result is the storage's side effect; null is returned to the caller.
            _storage.DiscardFiles(paths);
            return null;
        }

        public Byte[] Invoke(IEnumerable<IObject> objects, string extraArgs) { throw new NotSupportedException(); }
    }
}
