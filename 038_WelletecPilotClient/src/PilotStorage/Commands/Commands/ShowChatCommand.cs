/*
 * Opens the chat dialog for one selected item, given either as a path or as an object. The command
 * is always enabled. Its path visibility check filters out conflicted folders, access-denied
 * items, the virtual drive root and multi-item selections, and Invoke passes the selection to the
 * storage's ShowChatDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class ShowChatCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public ShowChatCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => ClientCore.PilotStorage.CommandIds.ShowChat;
        public string CommandName => CommandNames.ShowChat;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.CreateChatCommandCaption;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Copied to a list so the sequence is enumerated only once across the conflict test,
            // the All check and Count.
            var enumerable = paths.ToList();
            if (enumerable.IsConflictedFolders())
                return false;

            // The root is resolved once and compared with each absolute path, so the drive root
            // itself never shows the chat command.
            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // All runs before the count test. An empty list passes All but fails Count == 1, and
            // two items fail whatever their state.
            return enumerable.All(x => !x.State.HasFlag(ProjectFileState.AccessDenied) && 
                                       PathConverter.GetAbsolutePath(x.Path, _storage) != root) && enumerable.Count == 1;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            // An object selection needs exactly one item and no other condition.
            return objects.Count() == 1;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.ShowChatDialog(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.ShowChatDialog(objects);
            return null;
        }
    }
}
