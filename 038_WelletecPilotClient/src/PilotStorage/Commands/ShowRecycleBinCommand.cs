/*
 * Opens the recycle bin dialog through the dialog service, ignoring the selected paths and the
 * extra arguments. For paths it is always visible and enabled, and it provides no caption or icon.
 * The object overloads are hidden and disabled, and they throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class ShowRecycleBinCommand : IPilotStorageCommand
    {
        /// <summary>
        /// This public GUID is separate from CommandId, which is read from
        /// CommandIds.ShowRecycleBin.
        /// </summary>
        public static readonly Guid Id = new Guid("35A3C97C-560A-42F5-AA69-0E9A61FEDBA6");

        private readonly IDialogService _dialogService;

        public ShowRecycleBinCommand(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public Guid CommandId => CommandIds.ShowRecycleBin;
        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.ShowRecycleBin;
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // Callers receive null rather than a resource string for the caption.
            return null;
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
            return true;
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The dialog does not depend on the selection; both arguments are ignored.
            _dialogService.ShowRecycleBinDialog();
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
