/*
 * Menu command that copies links to the selected items and passes the paths or objects straight to
 * IPilotStorage.CopyLinkToClipboard. It is always enabled. For paths it is hidden on deleted
 * items, projects and the virtual drive root, while for objects it is always visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class CopyLinkCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public CopyLinkCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get { return CommandIds.CopyLink; }
        }

        public string CommandName
        {
            get { return CommandNames.CopyLink; }
        }

        /// <summary>
        /// There is no icon, and both Invoke overloads likewise return null.
        /// </summary>
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.CopyLink;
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
            // The drive root is computed once and compared with each item's absolute path. With an
            // empty selection, All returns true, so the command is shown.
            var pathsList = paths.ToList();
            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            return pathsList.All(x => !x.State.HasFlag(ProjectFileState.Deleted) && !x.IsProject && PathConverter.GetAbsolutePath(x.Path, _storage) != root);
        }

        /// <summary>
        /// Objects are never filtered: this overload is visible, like both IsEnabled overloads, for
        /// any input.
        /// </summary>
        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.CopyLinkToClipboard(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.CopyLinkToClipboard(objects);
            return null;
        }
    }
}
