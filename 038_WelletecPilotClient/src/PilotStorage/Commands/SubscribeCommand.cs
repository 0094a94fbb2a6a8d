/*
 * Subscribes the selected paths or objects through the storage, using an icon loaded once when the
 * type initializes. For paths, the command appears only when no item is ClientNew, Found or
 * ServerDeleted, none already has subscribers, and none is the virtual drive root.
 * Conflicted-folder selections hide it first. For objects, it appears while at least one object is
 * not yet subscribed. Both Invoke overloads forward their input to the storage and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class SubscribeCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// The icon is loaded once by the static initializer and returned for every selection.
        /// </summary>
        private static readonly byte[] Icon = IconsLoader.LoadIcon("subscribe.png");

        public SubscribeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Subsribe;

        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.Subscribe;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return Icon;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.SubscribeCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            // Objects are always enabled, so visibility alone decides whether the action can be
            // used.
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            if (pathInfos.IsConflictedFolders())
            {
                return false;
            }

            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // Every item must pass all five tests. A single item that already has subscribers, or
            // that is the root, hides the command for the whole selection.
            return pathInfos.All(x => !x.State.HasFlag(ProjectFileState.ClientNew)
                                      && !x.State.HasFlag(ProjectFileState.Found)
                                      && !x.State.HasFlag(ProjectFileState.ServerDeleted)
                                      && !x.HasSubscribers
                                      && PathConverter.GetAbsolutePath(x.Path, _storage) != root);
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            // The command is shown unless every object is already subscribed. For example, with A
            // subscribed and B not, All is false and the command is visible; an empty sequence
            // makes All true and hides it.
            return !objects.All(x => _storage.IsSubscribed(x));
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Subscribe(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            _storage.Subscribe(objects);
            return null;
        }
    }
}
