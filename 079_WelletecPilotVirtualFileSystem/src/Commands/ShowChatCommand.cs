/*
 * Opens the chat dialog for a single selected item, which may be a drive path or a repository
 * object, by handing the selection to IPilotStorage.ShowChatDialog. Path visibility filters out
 * conflicted folders, unloaded entries and the virtual drive root, and it allows exactly one
 * entry.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    class ShowChatCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public ShowChatCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public System.Guid CommandId => CommandIds.ShowChat;

        public string CommandName => CommandNames.ShowChat;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.CreateChatCommandCaption;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => true;

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // для выгруженных документов команду не показываем
            var pathInfos = paths.ToList();

            if (pathInfos.IsConflictedFolders())
                return false;

            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // Every entry must be loaded and must differ from the drive root once both are made
            // absolute, and the list must hold exactly one entry. An empty list passes All but
            // fails the count check.
            return pathInfos.All(x => !x.State.HasFlag(ProjectFileState.Unloaded) && PathConverter.GetAbsolutePath(x.Path, _storage) != root)
                && pathInfos.Count == 1;
        }

        /// <summary>
        /// For objects only the count matters, so selecting two objects hides the command.
        /// </summary>
        public bool IsVisible(IEnumerable<IObject> objects) => objects.Count() == 1;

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
