/*
 * Subscribes to selected drive paths or repository objects by passing them to
 * IPilotStorage.Subscribe. The command is shown only where no subscription exists yet. For paths,
 * the state flags, the subscription state carried in PathInfo and the drive root all filter the
 * selection. For objects, the storage is asked for each object's subscription state. The icon is
 * loaded once into a static field that every instance shares.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Images;
using Welletec.Pilot.VirtualFileSystem.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class SubscribeCommand : IPilotStorageCommand
    {
        private static readonly byte[] Icon = VfsIcons.Subscribe;
        private readonly IPilotStorage _storage;

        public SubscribeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public System.Guid CommandId => CommandIds.Subsribe;

        public string CommandName => CommandNames.Subscribe;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.SubscribeCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => Icon;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => true;

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // для выгруженных документов команду не показываем
            // для подписанных документов команду не показываем
            var pathInfops = paths.ToList();

            if (pathInfops.IsConflictedFolders())
                return false;

            var root = PathConverter.GetVirtualDriveRootPath(_storage);
            // An entry is rejected if it has any of the Unloaded, Signed or Mounted flags, if its
            // subscription state is anything other than None, or if it is the drive root. One
            // rejected entry hides the command for the whole selection, while an empty selection
            // shows it.
            return pathInfops.All(x =>
                !x.State.HasFlag(ProjectFileState.Unloaded)
                && !x.State.HasFlag(ProjectFileState.Signed)
                && !x.State.HasFlag(ProjectFileState.Mounted)
                && x.SubscriptionState == SubscriptionState.None
                && PathConverter.GetAbsolutePath(x.Path, _storage) != root);
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            // Unlike the path overload, this checks only the subscription state, and it asks
            // storage for each object instead of reading the state from the selection.
            return objects.All(x => _storage.GetSubscriptionState(x) == SubscriptionState.None);
        }
        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Subscribe(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.Subscribe(objects);
            return null;
        }
    }
}
