/*
 * Opens the properties dialog for one selected item through IPilotStorage.ShowPropertiesDialog,
 * with overloads for drive paths and for repository objects. Path visibility requires exactly one
 * entry, no conflicted folders, a loaded state and a path other than the virtual drive root.
 * Object visibility requires only exactly one object. Both Invoke overloads return null.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class ShowPropertiesCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _pilotStorage;

        public ShowPropertiesCommand(IPilotStorage pilotStorage)
        {
            _pilotStorage = pilotStorage;
        }

        public System.Guid CommandId => CommandIds.ShowProperties;

        public string CommandName => CommandNames.ShowProperties;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.ShowPropertiesStorageCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => true;

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // для выгруженных документов атрибуты не показываем
            var pathInfops = paths.ToList();

            // The count check comes first so that First below always has an element. With zero or
            // two paths the command is hidden.
            if (pathInfops.Count != 1)
                return false;

            if (pathInfops.IsConflictedFolders())
                return false;

            var info = pathInfops.First();
            var root = PathConverter.GetVirtualDriveRootPath(_pilotStorage);
            // The entry path is made absolute before it is compared with the root, so a relative
            // path to the root is hidden as well.
            return !info.State.HasFlag(ProjectFileState.Unloaded)
                   && PathConverter.GetAbsolutePath(info.Path, _pilotStorage) != root;
        }

        public bool IsVisible(IEnumerable<IObject> objects) => objects.Count() == 1;

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _pilotStorage.ShowPropertiesDialog(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _pilotStorage.ShowPropertiesDialog(objects);
            return null;
        }
    }
}
