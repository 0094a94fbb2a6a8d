/*
 * Opens the storage's history dialog for one selected file. The command is visible only for
 * exactly one item that is not a directory and is not flagged ClientNew. It is enabled when that
 * item reports history. The object overloads are hidden and disabled, and they throw on invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class ShowHistoryCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public ShowHistoryCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.ShowHistory;

        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.ShowHistory;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.ShowHistoryCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Only the first item is checked, which relies on IsVisible limiting the selection to
            // one item. An empty sequence makes First throw InvalidOperationException.
            return paths.First().HasHistory;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var enumerable = paths.ToList();
            // Selections of zero items or of several items hide the command.
            if (enumerable.Count() != 1)
            {
                return false;
            }
            var path = enumerable.ElementAt(0);
            // Either a ClientNew flag or a directory hides the command.
            return !path.State.HasFlag(ProjectFileState.ClientNew) && !path.IsDirectory;
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The path strings are forwarded unchanged to the storage, which opens the dialog.
            _storage.ShowHistoryDialog(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
