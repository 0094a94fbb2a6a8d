/*
 * Unfreezes frozen items, selected either as drive paths or as repository objects, through
 * IPilotStorage.Unfreeze. For paths, visibility comes from the ObjectState carried in each
 * PathInfo, and enablement comes from the access rights storage returns for the absolute path. For
 * objects, visibility and enablement are the same Frozen check.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Images;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class UnfreezeCommand : IPilotStorageCommand
    {
        private static readonly byte[] Icon = VfsIcons.Unfreeze;
        private readonly IPilotStorage _storage;

        public UnfreezeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public System.Guid CommandId => CommandIds.Unfreeze;

        public string CommandName => CommandNames.Unfreeze;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.UnfreezeStorageCommandCaption;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => Icon;

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Every path needs the Freeze access flag, and the loop stops at the first path
            // without it. An empty selection is enabled.
            foreach (var path in paths)
            {
                var objectFullPath = PathConverter.GetAbsolutePath(path.Path, _storage);
                var objectAccess = _storage.GetObjectAccess(objectFullPath);
                if (!objectAccess.HasFlag(AccessLevel.Freeze))
                    return false;
            }
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects) => objects.All(x => x.StateInfo.State == ObjectState.Frozen);

        public bool IsVisible(IEnumerable<PathInfo> paths) => paths.All(x => x.ObjectState == ObjectState.Frozen);

        /// <summary>
        /// Delegating here keeps object visibility identical to enablement, so a visible command
        /// for objects is never disabled.
        /// </summary>
        public bool IsVisible(IEnumerable<IObject> objects) => IsEnabled(objects);
        
        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Unfreeze(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.Unfreeze(objects);
            return null;
        }
    }
}
