/*
 * Opens the sharing-settings dialog for selected paths or objects and is always enabled. For
 * paths, it is hidden for selections flagged as conflicted folders, for ECM items and for the
 * virtual drive root. Selections in which every item is secret get a special icon and a prefixed
 * caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Images;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class SharingSettingsCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// One static icon shared by all instances, returned only when every selected item is
        /// secret.
        /// </summary>
        private static readonly byte[] SecretIcon = VfsIcons.GlassesBlind;

        public SharingSettingsCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.SharingSettings;

        public string CommandName => CommandNames.SharingSettings;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            if (paths.All(x => x.IsSecret))
                return SecretIcon;

            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // For example, the caption becomes "[" + secret title + "] " + sharing caption; an
            // empty selection also takes this branch, because All is true on an empty sequence.
            if (paths.All(x => x.IsSecret))
                return $"[{Resources.SecretTitle}] {Resources.SharingSettingsCommand}";

            return Resources.SharingSettingsCommand;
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
            var list = paths.ToList();
            if (list.IsConflictedFolders())
                return false;

            // The root path is computed once per call and compared with each item's converted
            // absolute path, so the drive root itself never gets the command.
            string root = PathConverter.GetVirtualDriveRootPath(_storage);
            return list.All(x => !x.State.HasFlag(ProjectFileState.Ecm) && PathConverter.GetAbsolutePath(x.Path, _storage) != root);
        }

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
