/*
 * Freezes storage objects, either by virtual path or by IObject, and gives the menu a static
 * freeze icon. Enablement for paths needs Freeze access on every path's absolute object path, as
 * reported by storage. Visibility hides the item for conflicted selections, the drive root and
 * already frozen objects. The IObject overloads allow it only when nothing is Frozen, and
 * visibility reuses that test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Images;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class FreezeCommand : IPilotStorageCommand
    {
        /// <summary>
        /// The icon bytes are read once and the same array is returned for every call.
        /// </summary>
        private static readonly byte[] Icon = VfsIcons.Freeze;
        private readonly IPilotStorage _storage;

        public FreezeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Freeze;

        public string CommandName => CommandNames.Freeze;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return Icon;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.FreezeStorageCommandCaption;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            // This selection-level check runs before the per-path access queries, so a matching
            // selection never reaches storage.
            if (pathInfos.IsAbortedFolders())
            {
                return false;
            }
            // Storage is queried for each path, and the first path lacking the Freeze right
            // disables the item.
            foreach (var path in pathInfos)
            {
                var objectPath = PathConverter.GetAbsolutePath(path.Path, _storage);
                var access = _storage.GetObjectAccess(objectPath);
                if (!access.HasFlag(AccessLevel.Freeze))
                {
                    return false;
                }
            }
            // This tests exact equality, unlike the HasFlag checks elsewhere, so a state that
            // combines Aborted with another flag still passes.
            return pathInfos.All(x => x.State != ProjectFileState.Aborted);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            // An object selection is enabled only while none of its objects is already Frozen, and
            // an empty selection passes.
            return objects.All(x => x.StateInfo.State != ObjectState.Frozen);
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();

            if (pathInfos.IsConflictedFolders())
            {
                return false;
            }
            if (pathInfos.IsConflicted())
            {
                return false;
            }
            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // Selecting the drive root hides the item even when access and state would allow it.
            var isVisibleForRootPath = pathInfos.All(x => PathConverter.GetAbsolutePath(x.Path, _storage) != root);
            return pathInfos.All(x => x.ObjectState != ObjectState.Frozen) && isVisibleForRootPath;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return IsEnabled(objects);
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Freeze(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.Freeze(objects);
            return null;
        }
    }
}
