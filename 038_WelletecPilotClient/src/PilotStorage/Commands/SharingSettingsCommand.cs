/*
 * Shows the sharing-settings action for paths and for objects, and opens the storage's sharing
 * dialog for whichever was selected. For paths, the command is hidden on conflicted folders, on
 * removed items, and on the virtual drive root itself. When every selected path is secret, the
 * command gets a special icon and a caption prefixed with the secret title. Both Invoke overloads
 * return null after showing the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class SharingSettingsCommand : IPilotStorageCommand
    {
        private static readonly byte[] SecretIcon = IconsLoader.LoadIcon("glasses_blind.png");
        
        private readonly IPilotStorage _storage;

        public SharingSettingsCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.SharingSettings; }
        }

        public string CommandName
        {
            get { return CommandNames.SharingSettings; }
        }

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            // Enumerable.All is true for an empty sequence, so an empty selection also gets the
            // secret icon. GetCaption applies the same test.
            return paths.All(x => x.IsSecret) ? SecretIcon : null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return paths.All(x => x.IsSecret) ? $"[{VisualElements.Properties.Resources.SecretTitle}] {Resources.SharingSettingsCommand}" : Resources.SharingSettingsCommand;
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
            var pathsList = paths.ToList();
            if (pathsList.IsConflictedFolders())
            {
                return false;
            }
            // The root path is computed once per call and compared with each path's absolute form
            // using string inequality, which is ordinal and case-sensitive.
            var virtualFolderRoot = PathConverter.GetVirtualDriveRootPath(_storage);
            // Hidden if any path carries the Removed flag or resolves exactly to the virtual drive
            // root.
            return pathsList.All(x => !x.State.HasFlag(ProjectFileState.Removed) && PathConverter.GetAbsolutePath(x.Path, _storage) != virtualFolderRoot);
        }

        /// <summary>
        /// Object selections are always visible and enabled, with no state or root checks.
        /// </summary>
        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.ShowSharingSettingsDialog(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.ShowSharingSettingsDialog(objects);
            return null;
        }
    }
}
