/*
 * Opens the recycle bin dialog through the dialog service, whatever paths are selected. The path
 * overloads are always visible and enabled, and their caption is null. The object overloads are
 * hidden and disabled, and their Invoke throws NotSupportedException.
 */
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class ShowRecycleBinCommand : IPilotStorageCommand
    {
        public static readonly Guid Id = new Guid("35A3C97C-560A-42F5-AA69-0E9A61FEDBA6");
        private readonly IPilotStorageDialogService _dialogService;

        public ShowRecycleBinCommand(IPilotStorageDialogService dialogService)
        {
            _dialogService = dialogService;
        }
        
        public Guid CommandId => CommandIds.ShowRecycleBin;

        public string CommandName => CommandNames.ShowRecycleBin;

        public string GetCaption(IEnumerable<PathInfo> paths) => null;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => false;

        public bool IsVisible(IEnumerable<PathInfo> paths) => true;

        public bool IsVisible(IEnumerable<IObject> objects) => false;

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The paths and extraArgs are ignored, because the dialog call takes no arguments.
            _dialogService.ShowRecycleBinDialog();
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
