/*
 * Locks a file when it has been opened with write access, and unlocks it after it closes, for
 * extensions listed in one setting. It relies on OpenCloseQueue for timing. With the default
 * periods, the lock is attempted about five seconds after opening. The unlock happens once the
 * file has stayed closed for more than five seconds. The extension set is loaded in the
 * constructor, refreshed through Notify, and the subscription is removed in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using SystemSettingsKeys = Welletec.Pilot.ProjectionsRepository.SystemSettingsKeys;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    class AutoLockController : OpenCloseQueue, ISettingsListener
    {
        private readonly IProjectItemsController _controller;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Lowercase dotted extensions used as a set, with the value repeating the key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _extensionsToLock = new ConcurrentDictionary<string, string>();

        public AutoLockController(IExceptionListener exceptionListener, IProjectItemsController controller,
            IPrioritizedQueue prioritizedQueue,
            ISettingsProvider settingsProvider) : base(exceptionListener, prioritizedQueue)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (settingsProvider == null)
            {
                throw new ArgumentNullException(nameof(settingsProvider));
            }

            _controller = controller;
            _settingsProvider = settingsProvider;

            _settingsProvider.Subscribe(SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey, this);
            UpdateExtensionsToLockList(_settingsProvider.GetSettingValue(SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey));
        }

        /// <summary>
        /// Runs after the base delay of MinOpenPeriod, five seconds by default. The file must still
        /// be open with write access, must not be read-only, and must have been open at least
        /// MinOpenPeriod minus 0.5 s (4.5 s by default). The half-second margin tolerates timer
        /// jitter. Its extension must also be configured. Returning true records the file so its
        /// close triggers DoUnlock.
        /// </summary>
        protected override bool ProcessOpen(ProjectFile item)
        {
            if (!item.IsOpened || !item.WriteAccessDemanded
                || item.IsReadOnly
                || item.OpenPeriod < MinOpenPeriod.Subtract(TimeSpan.FromMilliseconds(500))
                || !CanLockFile(item.Name))
            {
                return false;
            }
            DoLock(item);
            return true;
        }

        /// <summary>
        /// Every recorded non-null file goes to DoUnlock, which skips files that show no lock.
        /// </summary>
        protected override bool ProcessClose(ProjectFile projectFile)
        {
            if (projectFile == null)
            {
                return false;
            }
            DoUnlock(projectFile);
            return true;
        }

        private bool CanLockFile(string filename)
        {
            // A name without an extension yields an empty string, which is never in the set.
            var extension = Path.GetExtension(filename);
            if (extension == null)
            {
                return false;
            }

            return _extensionsToLock.ContainsKey(extension.ToLowerInvariant());
        }

        /// <summary>
        /// Uses the same parsing as the commit-only list in AutoCommitAndPublishController. Entries
        /// are split on GuidListSettings.Separator, then trimmed, lowercased and dot-prefixed, and
        /// duplicates are ignored.
        /// </summary>
        private void UpdateExtensionsToLockList(ISettingValue settingsValue)
        {
            var newValue = settingsValue.Join(GuidListSettings.Separator);
            _extensionsToLock.Clear();
            if (string.IsNullOrEmpty(newValue))
            {
                return;
            }
            var list = newValue.Split(new[] { GuidListSettings.Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => "." + x.Trim().ToLowerInvariant());
            foreach (var ext in list)
            {
                _extensionsToLock.TryAdd(ext, ext);
            }
        }

        private void DoLock(ProjectFile item)
        {
            _controller.LockFiles(new[] { item.StorageItem });
        }

        private void DoUnlock(ProjectFile file)
        {
            if (file.StorageItem.StateInfo.GetLockState() == LockState.None)
            {
                return; //Дополнительная проверка, что файл точно не залочен.
            }
            // SelfOnly is passed so that only the current user's own lock is asked to be released.
            _controller.UnlockFiles(new[] { file.FullPath }, UnlockPermition.SelfOnly);
        }

        public void Notify(string key, ISettingValue value)
        {
            if (key != SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey)
            {
                return;
            }

            UpdateExtensionsToLockList(value);
        }

        public override void Dispose()
        {
            // Worker threads are stopped before the settings subscription is removed.
            base.Dispose();
            _settingsProvider.Unsubscribe(SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey, this);
        }
    }
}
