using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using SystemSettingsKeys = Welletec.Pilot.ProjectionsRepository.SystemSettingsKeys;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// Commits, or commits and publishes, a file written on the drive once it has been closed for
    /// a second: commit when its extension is in the AutoCommitingFileExtensions setting
    /// ("docx;xlsx"), commit and publish when its mounted parent's type is named in the
    /// AutoPublishingExtensions setting ("Type:ext,ext;Type", a type alone for every extension).
    /// Only files the person has locked are committed this way.
    /// </summary>
    public class AutoCommitAndPublishController : OpenCloseQueue, ISettingsListener
    {
        private readonly IPilotStorageCommand _commitAndPublishCommand;
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorage _storage;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ConcurrentDictionary<string, List<string>> _extensionsToPublish = new ConcurrentDictionary<string, List<string>>();
        private readonly ConcurrentDictionary<string, string> _extensionsToCommitOnly = new ConcurrentDictionary<string, string>();
        private DateTime _lastPublishTime = DateTime.MinValue;

        public AutoCommitAndPublishController(IExceptionListener exceptionListener, IPilotStorage storage, IPrioritizedQueue prioritizedQueue,
            ISettingsProvider settingsProvider) : base(exceptionListener, prioritizedQueue)
        {
            _commitCommand = new CommitCommand(storage);
            _commitAndPublishCommand = new PublishAndCommitCommand(_commitCommand, new PublishCommand(storage), storage);
            _storage = storage;
            _settingsProvider = settingsProvider;
            _settingsProvider.Subscribe(SystemSettingsKeys.AutoPublishingExtensionsFeatureKey, this);
            _settingsProvider.Subscribe(SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey, this);
            UpdateExtensionsToPublishList(_settingsProvider.GetSettingValue(SystemSettingsKeys.AutoPublishingExtensionsFeatureKey));
            UpdateExtensionsToCommitOnlyList(_settingsProvider.GetSettingValue(SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey));
        }

        /// <summary>
        /// Every file opened writable is tracked at once.
        /// </summary>
        protected override TimeSpan MinOpenPeriod => TimeSpan.Zero;

        protected override TimeSpan MaxClosedPeriod => TimeSpan.FromSeconds(1);

        /// <summary>
        /// Publishes are spaced at least five seconds apart.
        /// </summary>
        private static TimeSpan MinLastPublishPeriod => TimeSpan.FromSeconds(5);

        protected override bool ProcessOpen(ProjectFile item)
        {
            return item.IsOpened && !item.IsReadOnly;
        }

        protected override bool ProcessClose(ProjectFile projectFile)
        {
            var pathInfo = projectFile == null ? null : _storage.GetPathInfo(projectFile.FullPath);
            if (pathInfo == null)
                return false;

            var infos = new[] { pathInfo };
            switch (GetRequiredAction(projectFile, pathInfo))
            {
                case PublishControllerAction.Commit:
                    if (projectFile.IsDeleted || !pathInfo.LockInfo.IsLockedMyself
                        || !_commitCommand.IsVisible(infos) || !_commitCommand.IsEnabled(infos))
                        return false;
                    _commitCommand.Invoke(new[] { projectFile.FullPath }, null);
                    return true;

                case PublishControllerAction.CommitAndPublish:
                    if (!pathInfo.LockInfo.IsLockedMyself
                        || !_commitAndPublishCommand.IsVisible(infos) || !_commitAndPublishCommand.IsEnabled(infos))
                        return false;
                    _commitAndPublishCommand.Invoke(new[] { projectFile.FullPath }, null);
                    _lastPublishTime = DateTime.UtcNow;
                    return true;

                default:
                    return false;
            }
        }

        protected override bool IsReady(ProjectFile projectFile)
        {
            var pathInfo = projectFile == null ? null : _storage.GetPathInfo(projectFile.FullPath);
            if (pathInfo == null)
                return false;
            var baseIsReady = base.IsReady(projectFile);
            if (GetRequiredAction(projectFile, pathInfo) == PublishControllerAction.CommitAndPublish)
                return baseIsReady && DateTime.UtcNow - _lastPublishTime > MinLastPublishPeriod;
            return baseIsReady;
        }

        private PublishControllerAction GetRequiredAction(ProjectFile projectFile, PathInfo pathInfo)
        {
            var ext = Path.GetExtension(pathInfo.Path);
            if (string.IsNullOrEmpty(ext))
                return PublishControllerAction.None;
            ext = ext.ToLowerInvariant();

            var action = _extensionsToCommitOnly.ContainsKey(ext) ? PublishControllerAction.Commit : PublishControllerAction.None;
            var parent = GetMountedParent(projectFile.StorageItem);
            if (parent?.Type == null || !_extensionsToPublish.TryGetValue(parent.Type.Name, out var extensions))
                return action;
            // An empty list publishes every extension under that type.
            return extensions.Count == 0 || extensions.Contains(ext) ? PublishControllerAction.CommitAndPublish : action;
        }

        /// <summary>
        /// The first mountable ancestor, as long as every ancestor on the way holds this one child
        /// only; else null.
        /// </summary>
        private IObject GetMountedParent(IObject storageItem)
        {
            var parent = storageItem.Parent;
            while (parent != null)
            {
                if (parent.Children.Count() > 1)
                    return null;
                if (parent.Type != null && parent.Type.IsMountable)
                    return parent;
                parent = parent.Parent;
            }
            return null;
        }

        public void Notify(string key, ISettingValue value)
        {
            if (key == SystemSettingsKeys.AutoPublishingExtensionsFeatureKey)
                UpdateExtensionsToPublishList(value);
            if (key == SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey)
                UpdateExtensionsToCommitOnlyList(value);
        }

        public override void Dispose()
        {
            base.Dispose();
            _settingsProvider.Unsubscribe(SystemSettingsKeys.AutoPublishingExtensionsFeatureKey, this);
            _settingsProvider.Unsubscribe(SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey, this);
        }

        private void UpdateExtensionsToPublishList(ISettingValue settingValue)
        {
            var settingsValue = settingValue.Join(";");
            _extensionsToPublish.Clear();
            if (string.IsNullOrEmpty(settingsValue))
                return;
            foreach (var type in settingsValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var typeAppsRules = type.Split(':');
                if (typeAppsRules.Length > 2)
                    throw new PilotException("Incorrect auto publish settings format.");
                _extensionsToPublish[typeAppsRules[0].Trim()] = typeAppsRules.Length == 1
                    ? new List<string>()
                    : typeAppsRules[1].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => "." + x.Trim().TrimStart('.').ToLowerInvariant()).ToList();
            }
        }

        private void UpdateExtensionsToCommitOnlyList(ISettingValue newSettingsValue)
        {
            _extensionsToCommitOnly.Clear();
            var settingsValue = newSettingsValue.Join(GuidListSettings.Separator);
            if (string.IsNullOrEmpty(settingsValue))
                return;
            foreach (var ext in settingsValue.Split(new[] { GuidListSettings.Separator }, StringSplitOptions.RemoveEmptyEntries)
                         .Where(x => !string.IsNullOrWhiteSpace(x))
                         .Select(x => "." + x.Trim().TrimStart('.').ToLowerInvariant()))
                _extensionsToCommitOnly.TryAdd(ext, ext);
        }
    }
}
