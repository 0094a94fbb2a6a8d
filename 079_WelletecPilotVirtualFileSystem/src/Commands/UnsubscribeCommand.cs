/*
 * A storage command that removes the subscription from the selected items by handing paths or
 * repository objects to IPilotStorage.Unsubscribe. Path selections read subscription state
 * directly from each PathInfo, while object selections ask the storage for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.Images;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    class UnsubscribeCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// Loaded once and shared by every instance.
        /// </summary>
        private static readonly byte[] Icon = VfsIcons.Unsubscribe;

        public UnsubscribeCommand(IPilotStorage storage)
        {
            _storage = storage;
        }

        public Guid CommandId
        {
            get => CommandIds.Unsubscribe;
        }

        public string CommandName => CommandNames.Unsubscribe;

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
            // All returns true for an empty selection, so an empty set counts as enabled.
            return paths.All(x => x.SubscriptionState == SubscriptionState.Subscribed);
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return objects.All(x => _storage.GetSubscriptionState(x) == SubscriptionState.Subscribed);
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Materialised once because the list is checked by IsConflictedFolders and then
            // enumerated again.
            List<PathInfo> pathsList = paths.ToList();
            if (pathsList.IsConflictedFolders())
            {
                return false;
            }

            // Shown only when every item has a subscription state other than None, its parent disk
            // is not from an old version, and its parent is not inaccessible to the current user.
            // Both Subscribed and other non-None states are visible, while IsEnabled narrows this
            // to Subscribed.
            return pathsList.All(x => !x.State.HasFlag(ProjectFileState.ParentDiskFromOldVersion)
                                      && x.SubscriptionState != SubscriptionState.None
                                      && !x.State.HasFlag(ProjectFileState.ParentNotAccessibleByMe));
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return objects.All(x => _storage.GetSubscriptionState(x) != SubscriptionState.None);
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.Unsubscribe(paths);
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _storage.Unsubscribe(objects);
            return null;
        }
    }
}
