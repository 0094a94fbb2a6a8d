/*
 * Opens the projects explorer dialog for the selected paths, and shows itself only when every
 * selected path resolves to the virtual drive root. Conflicted-folder selections, as judged by
 * IsConflictedFolders, hide it before any path conversion. The root is computed once per check
 * from the storage and compared with each item's absolute path. Invoke copies the paths into a
 * list before handing them to the dialog service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class ShowProjectsExplorerCommand : IPilotStorageCommand
    {
        private readonly IDialogService _dialogService;
        private readonly IPilotStorage _storage;

        public ShowProjectsExplorerCommand(IDialogService dialogService, IPilotStorage storage)
        {
            _dialogService = dialogService;
            _storage = storage;
        }

        public Guid CommandId => CommandIds.ShowProjectsExplorer;

        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.ShowProjectsExplorer;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.ShowProjectsExplorerCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // This test runs first, so such selections never reach PathConverter.
            if (pathInfos.IsConflictedFolders())
            {
                return false;
            }

            // The root is computed once per check; the string == below is ordinal and
            // case-sensitive, so a path that differs from the root only in letter case hides the
            // command.
            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            return pathInfos.All(p => PathConverter.GetAbsolutePath(p.Path, _storage) == root);
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // ToList materializes the sequence, so the dialog receives a list even when the caller
            // passes a lazy enumerable.
            _dialogService.ShowProjectsExplorer(paths.ToList());
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
