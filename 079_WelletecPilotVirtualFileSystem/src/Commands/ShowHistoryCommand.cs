/*
 * Shows the history dialog for one file on the virtual drive by passing the path to
 * IPilotStorage.ShowHistoryDialog. It is visible only for a single loaded entry that is not a
 * directory, and enabled only when that entry reports history. The object overloads are hidden and
 * disabled, and Invoke on objects throws NotSupportedException.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class ShowHistoryCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public ShowHistoryCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.ShowHistory;

        public string CommandName => CommandNames.ShowHistory;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.ShowHistoryCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        /// <summary>
        /// Only the first entry is read, which matches IsVisible's one-entry rule. At least one
        /// entry is needed, because First throws on an empty sequence.
        /// </summary>
        public bool IsEnabled(IEnumerable<PathInfo> paths) => paths.First().HasHistory;

        public bool IsEnabled(IEnumerable<IObject> objects) => false;

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfop = paths.ToList();

            // Selecting two files, or none, hides the command.
            if (pathInfop.Count() != 1)
                return false;

            var info = pathInfop.ElementAt(0);
            return !info.State.HasFlag(ProjectFileState.Unloaded)
                   && !info.IsDirectory;
        }

        public bool IsVisible(IEnumerable<IObject> objects) => false;

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.ShowHistoryDialog(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
