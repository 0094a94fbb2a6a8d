/*
 * Copies links for the selection to the clipboard through storage, and works with both paths and
 * IObjects. For paths, the item is hidden if any path is New, is a project, or resolves to the
 * virtual drive root. The IObject checks always allow it. Enablement is always true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class CopyLinkCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;

        public CopyLinkCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.CopyLink;

        public string CommandName => CommandNames.CopyLink;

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
            var enumerable = paths.ToList();
            // The root is computed once and compared with each path after it has been converted to
            // its absolute form. This hides the item when the drive root itself is selected.
            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            return enumerable.All(x => !x.State.HasFlag(
                 ProjectFileState.New
                ) && !x.IsProject && PathConverter.GetAbsolutePath(x.Path, _storage) != root);
        }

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
