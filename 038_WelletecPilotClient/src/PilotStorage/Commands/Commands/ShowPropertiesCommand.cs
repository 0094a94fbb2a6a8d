/*
 * Opens the properties dialog for one selected item, supplied as a path or as an object. The
 * command is always enabled. For paths it is visible only when one item is selected, that item is
 * not a conflicted folder, access is not denied and it is not the virtual drive root. Invoke
 * forwards the selection to the storage's ShowPropertiesDialog.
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
    class ShowPropertiesCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _pilotStorage;

        public ShowPropertiesCommand(IPilotStorage pilotStorage)
        {
            _pilotStorage = pilotStorage;
        }

        public Guid CommandId => ClientCore.PilotStorage.CommandIds.ShowProperties;

        public string CommandName => CommandNames.ShowProperties;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.ShowPropertiesStorageCommand;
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
            var enumerable = paths.ToList();

            // Checking the count first skips the conflict test and the path conversion for empty
            // or multi-item selections.
            if (enumerable.Count != 1)
                return false;

            if (enumerable.IsConflictedFolders())
                return false;

            var pathInfo = enumerable.First();
            // An item whose absolute path equals the drive root is hidden, as is any item whose
            // state carries AccessDenied.
            var root = PathConverter.GetVirtualDriveRootPath(_pilotStorage);
            return !pathInfo.State.HasFlag(ProjectFileState.AccessDenied) &&
                PathConverter.GetAbsolutePath(pathInfo.Path, _pilotStorage) != root;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            // An object selection needs exactly one item and no further check.
            return objects.Count() == 1;
        }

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
