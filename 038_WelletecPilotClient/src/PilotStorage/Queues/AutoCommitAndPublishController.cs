/*
 * Commits, or commits and publishes, files that were opened for editing and then closed, choosing
 * the action from two extension settings. Those settings are loaded in the constructor, refreshed
 * through Notify, and released in Dispose. The base queue calls ProcessOpen right away because
 * MinOpenPeriod is zero. Only files it accepts, opened and not read-only, get their close queued.
 * On close, IsReady holds a file back until it has been closed for over one second. For
 * publishing, it also waits until five seconds have passed since the last publish. ProcessClose
 * then runs the chosen command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using SystemSettingsKeys = Welletec.Pilot.ProjectionsRepository.SystemSettingsKeys;
using PilotException = Welletec.Pilot.Common.PilotException;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    class AutoCommitAndPublishController : OpenCloseQueue, ISettingsListener
    {
        private readonly IPilotStorageCommand _commitAndPublishCommand;
        private readonly IPilotStorageCommand _commitCommand;
        private readonly IPilotStorage _storage;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Maps a parent type name to lowercase extensions that start with a dot. An empty list
        /// means files of any extension under that type are published.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> _extensionsToPublish = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Lowercase dotted extensions that are only committed. The dictionary is used as a set,
        /// with the value repeating the key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _extensionsToCommitOnly = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// MinValue lets the first publish pass the five-second throttle in IsReady at once.
        /// </summary>
        private DateTime _lastPublishTime = DateTime.MinValue;

        public AutoCommitAndPublishController(IExceptionListener exceptionListener, IPilotStorage storage, IPrioritizedQueue prioritizedQueue,
            ISettingsProvider settingsProvider)
            : base(exceptionListener, prioritizedQueue)
        {
            _commitCommand = new Commands.CommitCommand(storage);
            // Commit-and-publish reuses the same commit command instance that is used for
            // commit-only files.
            _commitAndPublishCommand = new PublishAndCommitCommand(_commitCommand, new PublishCommand(storage), storage);
            _storage = storage;
            _settingsProvider = settingsProvider;

            // Subscribing and then reading the current values means the lists are filled at
            // construction rather than only at the first Notify.
            _settingsProvider.Subscribe(SystemSettingsKeys.AutoPublishingExtensionsFeatureKey, this);
            _settingsProvider.Subscribe(SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey, this);
            UpdateExtensionsToPublishList(_settingsProvider.GetSettingValue(SystemSettingsKeys.AutoPublishingExtensionsFeatureKey));
            UpdateExtensionsToCommitOnlyList(_settingsProvider.GetSettingValue(SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey));
        }

        /// <summary>
        /// A zero period makes the base ExecuteDelayed run the open step inline, without a timer.
        /// </summary>
        protected override TimeSpan MinOpenPeriod => TimeSpan.FromSeconds(0);

        /// <summary>
        /// With the base IsReady, a closed file becomes ready once its ClosePeriod exceeds one
        /// second. Until then, it is re-queued every second.
        /// </summary>
        protected override TimeSpan MaxClosedPeriod => TimeSpan.FromSeconds(1);

        private TimeSpan MinLastPublishPeriod => TimeSpan.FromSeconds(5);

        /// <summary>
        /// Returning true adds the file to the base opened set, which is the only way its later
        /// close gets queued.
        /// </summary>
        protected override bool ProcessOpen(ProjectFile item)
        {
            return item.IsOpened && !item.IsReadOnly;
        }

        /// <summary>
        /// The base class ignores this return value and removes the file from the opened set either
        /// way, so a false result is not retried.
        /// </summary>
        protected override bool ProcessClose(ProjectFile projectFile)
        {
            if (projectFile == null)
            {
                return false;
            }

            var pathInfo = _storage.GetPathInfo(projectFile.FullPath);
            if (pathInfo == null)
            {
                return false;
            }

            var requiredAction = GetRequiredActionByExt(projectFile, pathInfo);
            switch (requiredAction)
            {
                case PublishControllerAction.Commit:
                    // A commit goes ahead only for a file that is not deleted, is locked by the
                    // current user, and for which the command is visible and enabled.
                    if (!CanAutoCommit(projectFile, new[] { pathInfo }))
                    {
                        return false;
                    }
                    _commitCommand.Invoke(new[] { projectFile.FullPath }, null);
                    return true;

                case PublishControllerAction.CommitAndPublish:
                    if (!CanAutoPublish(projectFile, new[] { pathInfo }))
                    {
                        return false;
                    }
                    _commitAndPublishCommand.Invoke(new[] { projectFile.FullPath }, null);
                    // Recording the time here is what throttles the next publish in IsReady.
                    _lastPublishTime = DateTime.UtcNow;
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds a publish throttle on top of the base check. For example, if the last publish was
        /// at 10:00:00 and the file is otherwise ready at 10:00:03, the gap is 3 s, which is not
        /// above 5 s. The base queue re-enqueues it, and it retries each second until after
        /// 10:00:05.
        /// </summary>
        protected override bool IsReady(ProjectFile projectFile)
        {
            if (projectFile == null)
            {
                return false;
            }

            var pathInfo = _storage.GetPathInfo(projectFile.FullPath);
            if (pathInfo == null)
            {
                return false;
            }

            var action = GetRequiredActionByExt(projectFile, pathInfo);
            var baseIsReady = base.IsReady(projectFile);
            if (action == PublishControllerAction.CommitAndPublish)
            {
                return baseIsReady &&
                       DateTime.UtcNow - _lastPublishTime > MinLastPublishPeriod;
            }
            return baseIsReady;
        }

        /// <summary>
        /// Starts from Commit if the extension is in the commit-only set, otherwise None. It then
        /// upgrades to CommitAndPublish when a mountable ancestor's type has a publish rule whose
        /// list is empty or contains the extension. For example, with the rule "Drawing:dwg" and
        /// file "a.DWG" under a mountable "Drawing" item, ".dwg" matches and the result is
        /// CommitAndPublish.
        /// </summary>
        private PublishControllerAction GetRequiredActionByExt(ProjectFile projectFile, PathInfo pathInfo)
        {
            var ext = Path.GetExtension(pathInfo.Path);
            if (ext == null)
            {
                return PublishControllerAction.None;
            }

            // Path.GetExtension returns an empty string for a name without an extension. That
            // never matches the commit-only set, but it does pass the empty-list rule below.
            var action = _extensionsToCommitOnly.ContainsKey(ext.ToLowerInvariant())
                    ? PublishControllerAction.Commit
                    : PublishControllerAction.None;
            //проверка что у него есть маунченный родитель чтобы смонтировать расширения
            var parent = GetMountedParent(projectFile.StorageItem);
            if (parent?.Type == null)
            {
                return action;
            }

            //проверка что у родителя есть настройки автопубликации
            if (!_extensionsToPublish.ContainsKey(parent.Type.Name))
            {
                return action;
            }

            var extensionsForAutoPublish = _extensionsToPublish[parent.Type.Name];
            // An empty list is the "Type" form of the setting without extensions, and it accepts
            // every extension.
            if (extensionsForAutoPublish.Count == 0
                || extensionsForAutoPublish.Contains(ext.ToLowerInvariant()))
            {
                action = PublishControllerAction.CommitAndPublish;
            }

            return action;
        }

        private bool CanAutoCommit(ProjectFile projectFile, PathInfo[] infos)
        {
            if (projectFile.IsDeleted)
            {
                return false;
            }

            // Every path must be locked by the current user; a lock held by someone else or no
            // lock at all blocks the commit.
            if (infos.Any(x => !x.LockInfo.IsLockedMyself))
            {
                return false;
            }

            if (!_commitCommand.IsVisible(infos) || !_commitCommand.IsEnabled(infos))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same lock and visibility/enabled checks as CanAutoCommit, applied to the
        /// commit-and-publish command.
        /// </summary>
        private bool CanAutoPublish(ProjectFile projectFile, PathInfo[] infos)
        {
            if (infos.Any(x => !x.LockInfo.IsLockedMyself))
            {
                return false;
            }

            if (!_commitAndPublishCommand.IsVisible(infos) || !_commitAndPublishCommand.IsEnabled(infos))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Climbs the ancestors and gives up, returning null, at the first one with more than one
        /// child. So only a chain of single-child ancestors can reach a mountable item. Because the
        /// child count is checked first, a mountable ancestor with several children also yields
        /// null.
        /// </summary>
        private IObject GetMountedParent(IObject storageItem)
        {
            var parent = storageItem.Parent;
            while (true)
            {
                if (parent == null)
                {
                    return null;
                }
                if (parent.Children.Count() > 1)
                {
                    return null;
                }
                if (parent.Type != null && parent.Type.IsMountable)
                {
                    return parent;
                }
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Each key rebuilds only its own list, and keys for other settings are ignored.
        /// </summary>
        public void Notify(string key, ISettingValue value)
        {
            if (key == SystemSettingsKeys.AutoPublishingExtensionsFeatureKey)
            {
                UpdateExtensionsToPublishList(value);
            }

            if (key == SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey)
            {
                UpdateExtensionsToCommitOnlyList(value);
            }
        }

        public override void Dispose()
        {
            // The base Dispose stops and joins the worker threads before the settings
            // subscriptions are removed.
            base.Dispose();
            _settingsProvider.Unsubscribe(SystemSettingsKeys.AutoPublishingExtensionsFeatureKey, this);
            _settingsProvider.Unsubscribe(SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey, this);
        }

        /// <summary>
        /// The setting is parsed as ';'-separated entries, each either "Type" or "Type:ext1,ext2".
        /// For example, "Drawing:dwg, PDF;Report" gives Drawing → [".dwg", ".pdf"] and Report → []
        /// (any extension). An entry with more than one colon throws PilotException.
        /// </summary>
        private void UpdateExtensionsToPublishList(ISettingValue settingValue)
        {
            var settingsValue = settingValue.Join(";");
            // Clearing comes before the null check, so a null setting leaves no publish rules.
            _extensionsToPublish.Clear();
            if (settingsValue == null)
            {
                return;
            }

            var types = settingsValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var type in types)
            {
                var typeAppsRules = type.Split(new[] { ":" }, StringSplitOptions.None);
                if (typeAppsRules.Length < 0 || typeAppsRules.Length > 2)
                {
                    throw new PilotException("Incorrect auto publish settings format.");
                }

                var typeName = typeAppsRules[0].Trim();
                if (typeAppsRules.Length == 1)
                {
                    _extensionsToPublish[typeName] = new List<string>();
                    continue;
                }

                // Extensions are trimmed, lowercased and dot-prefixed so they compare directly
                // with Path.GetExtension output lowercased in GetRequiredActionByExt.
                var extensions = typeAppsRules[1]
                    .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => "." + x.Trim().ToLowerInvariant())
                    .ToList();
                _extensionsToPublish[typeName] = extensions;
            }
        }

        /// <summary>
        /// Builds the commit-only set from the setting's entries split on
        /// GuidListSettings.Separator. Each entry is trimmed, lowercased and dot-prefixed, so
        /// "DOCX" becomes ".docx", and TryAdd drops duplicates. A null or empty value leaves the
        /// set empty.
        /// </summary>
        private void UpdateExtensionsToCommitOnlyList(ISettingValue newSettingsValue)
        {
            _extensionsToCommitOnly.Clear();
            var settingsValue = newSettingsValue.Join(GuidListSettings.Separator);
            if (string.IsNullOrEmpty(settingsValue))
            {
                return;
            }

            var list = settingsValue.Split(new[] { GuidListSettings.Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => "." + x.Trim().ToLowerInvariant());
            foreach (var ext in list)
            {
                _extensionsToCommitOnly.TryAdd(ext, ext);
            }
        }
    }
}
