/*
 * Removes subscriptions for the selected paths or objects through the storage, using an icon
 * loaded once when the type initializes. For paths, the command is visible after the
 * conflicted-folder check when every item has subscribers and is neither ClientNew nor Found. For
 * objects, it is visible when all of them are subscribed. Both kinds are always enabled, and both
 * Invoke overloads forward their input to the storage's Unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class UnsubscribeCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        private static readonly byte[] Icon = IconsLoader.LoadIcon("unsubscribe.png");

        public UnsubscribeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId => CommandIds.Unsubscribe;

        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.Unsubscribe;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return Icon;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.UnsubscribeCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths.ToList();
            if (pathInfos.IsConflictedFolders())
            {
                return false;
            }
            // Unlike SubscribeCommand, ServerDeleted items and the virtual drive root are not
            // excluded here. A root item that has subscribers can therefore show this command.
            return pathInfos.All(x => !x.State.HasFlag(ProjectFileState.ClientNew)
                                      && x.HasSubscribers
                                      && !x.State.HasFlag(ProjectFileState.Found));
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            // This is the exact negation of SubscribeCommand's object test, so for any object
            // selection only one of the two is visible. An empty sequence returns true and shows
            // this one.
            return objects.All(x => _storage.IsSubscribed(x));
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Unsubscribe(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            // The objects are forwarded as given, and the method returns null like the path
            // overload.
            _storage.Unsubscribe(objects);
            return null;
        }
    }
}
