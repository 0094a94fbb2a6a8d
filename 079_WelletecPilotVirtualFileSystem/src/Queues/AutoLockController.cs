using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using SystemSettingsKeys = Welletec.Pilot.ProjectionsRepository.SystemSettingsKeys;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// Locks a file opened for writing when its extension is in the auto-lock list (the
    /// AutoBlockingFileExtensions setting, "dwg;docx") once it has stayed open MinOpenPeriod, and
    /// unlocks the person's own lock after it has been closed.
    /// </summary>
    public class AutoLockController : OpenCloseQueue, ISettingsListener
    {
        private readonly IProjectItemsController _controller;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ConcurrentDictionary<string, string> _extensionsToLock = new ConcurrentDictionary<string, string>();

        public AutoLockController(IExceptionListener exceptionListener, IProjectItemsController controller,
            IPrioritizedQueue prioritizedQueue, ISettingsProvider settingsProvider) : base(exceptionListener, prioritizedQueue)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            _settingsProvider.Subscribe(SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey, this);
            UpdateExtensionsToLockList(_settingsProvider.GetSettingValue(SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey));
        }

        protected override bool ProcessOpen(ProjectFile item)
        {
            // The timer may fire a little before the full period.
            if (!item.IsOpened || !item.WriteAccessDemanded || item.IsReadOnly
                || OpenPeriod(item) < MinOpenPeriod.Subtract(TimeSpan.FromMilliseconds(500))
                || !CanLockFile(item.Name))
                return false;
            _controller.LockFiles(new[] { item.StorageItem });
            return true;
        }

        protected override bool ProcessClose(ProjectFile projectFile)
        {
            if (projectFile == null)
                return false;
            if (projectFile.StorageItem.StateInfo.GetLockState() != DataClasses.LockState.None)
                _controller.UnlockFiles(new[] { projectFile.FullPath }, UnlockPermition.SelfOnly);
            return true;
        }

        private bool CanLockFile(string filename)
        {
            var extension = Path.GetExtension(filename);
            return !string.IsNullOrEmpty(extension) && _extensionsToLock.ContainsKey(extension.ToLowerInvariant());
        }

        private void UpdateExtensionsToLockList(ISettingValue settingsValue)
        {
            var newValue = settingsValue.Join(GuidListSettings.Separator);
            _extensionsToLock.Clear();
            if (string.IsNullOrEmpty(newValue))
                return;
            foreach (var ext in newValue.Split(new[] { GuidListSettings.Separator }, StringSplitOptions.RemoveEmptyEntries)
                         .Where(x => !string.IsNullOrWhiteSpace(x))
                         .Select(x => "." + x.Trim().TrimStart('.').ToLowerInvariant()))
                _extensionsToLock.TryAdd(ext, ext);
        }

        public void Notify(string key, ISettingValue value)
        {
            if (key == SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey)
                UpdateExtensionsToLockList(value);
        }

        public override void Dispose()
        {
            base.Dispose();
            _settingsProvider.Unsubscribe(SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey, this);
        }
    }
}
