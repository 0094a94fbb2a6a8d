/*
 * Freezes storage items given either as file paths or as objects, handing them straight to the
 * storage's Freeze. For paths, enablement needs no aborted folders, Delete access on each item and
 * no Ignored item. Visibility excludes conflicted items, the drive root and items already in the
 * Deleted object state. For objects, both checks only require that no object is Deleted, the
 * opposite of UnfreezeCommand's test. The icon is loaded once and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class FreezeCommand : IPilotStorageCommand
    {
        static readonly byte[] Icon = IconsLoader.LoadIcon("freeze.png");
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
            return Client.Properties.Resources.FreezeStorageCommandCaption;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Materialised once so the aborted-folder check, the access loop and the final test
            // all read the same list.
            var pathsList = paths.ToList();
            if (pathsList.IsAbortedFolders())
                return false;

            foreach (var path in pathsList)
            {
                var absolute = PathConverter.GetAbsolutePath(path.Path, _storage);
                var access = _storage.GetObjectAccess(absolute);
                // Stops at the first path lacking Delete access; with three paths where the second
                // fails, the third is never queried.
                if (!access.HasFlag(AccessLevel.Delete))
                    return false;
            }
            // Reached only after every access check passed; an empty selection returns true here.
            return pathsList.All(x => x.State != ProjectFileState.Ignored);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return objects.All(x => x.StateInfo.State != ObjectState.Deleted);
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathsList = paths.ToList();
            // Both conflict checks run before any path conversion, so conflicted selections are
            // hidden without touching the storage.
            if (pathsList.IsConflictedFolders())
                return false;

            if (pathsList.IsConflicted())
                return false;

            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            var pathsVisible = pathsList.All(x => PathConverter.GetAbsolutePath(x.Path, _storage) != root);
            // Visible only if no item is Deleted and no item is the drive root.
            return pathsList.All(x => x.ObjectState != ObjectState.Deleted) && pathsVisible;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return objects.All(x => x.StateInfo.State != ObjectState.Deleted);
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
