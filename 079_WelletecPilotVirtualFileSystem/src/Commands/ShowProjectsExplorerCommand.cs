/*
 * Opens the projects explorer from the root of the virtual drive. IsVisible shows the command only
 * when no folder conflict is reported and every selected path resolves to the drive root. Invoke
 * then passes the materialized path list to the dialog service. The object overloads are disabled
 * and hidden, and Invoke on objects throws NotSupportedException.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class ShowProjectsExplorerCommand : IPilotStorageCommand
    {
        private readonly IPilotStorageDialogService _dialogService;
        private readonly IPilotStorage _storage;

        public ShowProjectsExplorerCommand(IPilotStorageDialogService dialogService, IPilotStorage storage)
        {
            _dialogService = dialogService;
            _storage = storage;
        }

        public Guid CommandId => CommandIds.ShowProjectsExplorer;

        public string CommandName => CommandNames.ShowProjectsExplorer;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.ShowProjectsExplorerCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => false;

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfops = paths.ToList();

            if (pathInfops.IsConflictedFolders())
                return false;

            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // Both sides go through PathConverter, so a relative entry path can match the absolute
            // root. An empty selection passes All and shows the command.
            return pathInfops.All(p => PathConverter.GetAbsolutePath(p.Path, _storage) == root);
        }

        public bool IsVisible(IEnumerable<IObject> objects) => false;

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // ToList gives the dialog service a fixed list instead of a lazy sequence.
            _dialogService.ShowProjectsExplorer(paths.ToList());
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
