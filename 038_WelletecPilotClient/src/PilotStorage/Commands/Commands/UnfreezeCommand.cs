/*
 * Unfreezes storage items, mirroring FreezeCommand. It is shown only when every selected path or
 * object is in the Deleted state, and Invoke passes them to the storage's Unfreeze. For paths,
 * enablement needs Delete access on each item's absolute path; for objects it repeats the Deleted
 * test. No aborted, conflicted, ignored or root checks apply. The icon is loaded once and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class UnfreezeCommand : IPilotStorageCommand
    {
        static readonly byte[] Icon = IconsLoader.LoadIcon("unfreeze.png");
        private readonly IPilotStorage _storage;

        public UnfreezeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Unfreeze;
        public string CommandName => CommandNames.Unfreeze;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return Icon;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.UnfreezeStorageCommandCaption;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // The sequence is read lazily and the loop returns at the first path without Delete
            // access; an empty selection is enabled.
            foreach (var path in paths)
            {
                var absolute = PathConverter.GetAbsolutePath(path.Path, _storage);
                var access = _storage.GetObjectAccess(absolute);
                if (!access.HasFlag(AccessLevel.Delete))
                    return false;
            }
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return objects.All(x => x.StateInfo.State == ObjectState.Deleted);
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // All is true on an empty selection, so no paths still counts as visible.
            return paths.All(x => x.ObjectState == ObjectState.Deleted);
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return objects.All(x => x.StateInfo.State == ObjectState.Deleted);
        }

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
